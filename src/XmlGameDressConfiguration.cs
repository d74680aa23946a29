/*
 * Holds the dress settings of an edition. DefaultDressId is a required protobuf field that
 * defaults to -1, DressCount defaults to 1, and Shirts stays null unless the data supplies it.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("DressConfiguration")]
public class XmlGameDressConfiguration
{
	/* 1 */ [ProtoMember(1, IsRequired = true)]
	[XmlAttribute]
	public int DefaultDressId = -1;
	/* 2 */ [ProtoMember(2)]
	[XmlAttribute]
	public string DefaultShirtTextureId;
	/* 3 */ [ProtoMember(3)]
	[XmlArray]
	public XmlGameShirt[] Shirts;
	/* 4 */ [ProtoMember(4)]
	[XmlAttribute]
	public int DressCount = 1;
}
