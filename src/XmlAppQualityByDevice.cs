/*
 * Maps a device model name, matched case-insensitively by XmlAppSectionDeviceQuality, to a quality
 * setting.
 */
using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;


[ProtoContract]
[XmlType("Device")]
public class XmlAppQualityByDevice {

	[ProtoMember(1)]
	[XmlAttribute]
	public string Model;

	[ProtoMember(2)]
	public XmlAppQuality Quality;
}
