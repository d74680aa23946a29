/*
 * Names one track of a level. XmlGameEdition matches it, ignoring case, against the edition's
 * track list.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("Track")]
public class XmlLevelTrack
{
	/* 1 */ [ProtoMember(1)]
	[XmlAttribute]
	public string Name;
}
