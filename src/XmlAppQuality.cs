/*
 * Quality choice for a device or spec: FpsLimit is -1 when its attribute is absent and Level is 0.
 */
using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;



[ProtoContract]
[XmlType("Quality")]
public class XmlAppQuality {

	[ProtoMember(1)]
	[XmlAttribute]
	public int FpsLimit = -1;

	[ProtoMember(2)]
	[XmlAttribute]
	public int Level;
}
