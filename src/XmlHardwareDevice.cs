/*
 * A known device: its model name and screen diagonal, stored as XML attributes on a Device
 * element.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ProtoBuf;


[ProtoContract]
[XmlType("Device")]
public class XmlHardwareDevice {

	[ProtoMember(1)]
	[XmlAttribute]
	public float Diagonal;

	[ProtoMember(2)]
	[XmlAttribute]
	public string Model;
}
