/*
 * A config section (protobuf name "o") listing all levels, from which ReadLevels picks those named
 * in an edition.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract(Name = "o")]
[XmlType("GameLevels")]
public class XmlGameLevels : XmlSection
{
	/* 1 */ [ProtoMember(1)]
	[XmlArray]
	public XmlGameLevel[] Levels;
}
