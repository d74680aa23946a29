/*
 * Pairs a dress id with a shirt texture id, as listed in the dress configuration's Shirts array.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("Shirt")]
public class XmlGameShirt
{
	/* 1 */ [ProtoMember(1)]
	[XmlAttribute]
	public int DressId;
	/* 2 */ [ProtoMember(2)]
	[XmlAttribute]
	public string TextureId;
}
