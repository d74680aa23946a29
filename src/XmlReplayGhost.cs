/*
 * Records one replay ghost: its name, ghost type and timestamp. XmlGameUserConfig keeps a list of
 * these as MultiGhosts.
 */
using System.Xml.Serialization;
using ProtoBuf;
using App.Gameplay;

[ProtoContract]
[XmlType("ReplayGhost")]
public class XmlReplayGhost
{
	/* 1 */ [ProtoMember(1)]
	[XmlAttribute]
	public string Name;
	/* 2 */ [ProtoMember(2)]
	[XmlAttribute]
	public RaceState.GhostType GhostType;
	/* 3 */ [ProtoMember(3)]
	[XmlAttribute]
	public long Timestamp;
}
