/*
 * Describes one level: its order, name, stars needed to unlock it, and the track names that
 * XmlGameEdition resolves to full track entries.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;

[ProtoContract]
[XmlType("Level")]
public class XmlGameLevel
{
	/* 1 */ [ProtoMember(1)]
	[XmlAttribute]
	public int Order;
	/* 2 */ [ProtoMember(2)]
	[XmlAttribute]
	public string Name;
	/* 3 */ [ProtoMember(3)]
	[XmlAttribute]
	public int StarsForUnlock;
	/* 4 */ [ProtoMember(4)]
	[XmlArray]
	public List<XmlLevelTrack> Tracks = new List<XmlLevelTrack>();
}
