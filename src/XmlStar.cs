/*
 * Holds one star goal of a track. Order selects the star, and GetStarTarget reads Value as -1, 0
 * or positive.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("Star")]
public class XmlStar
{
	/* 1 */ [ProtoMember(1)]
	[XmlAttribute]
	public int Order;
	/* 2 */ [ProtoMember(2)]
	[XmlAttribute]
	public int Value;
}
