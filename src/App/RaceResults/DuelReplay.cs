/*
 * Declares a stored duel replay record that protobuf and XML can both read and write. Ghost is the
 * only member that is not written as an XML attribute.
 */
using System.Xml.Serialization;
using ProtoBuf;

namespace App.RaceResults
{
	/// <summary>
	/// Protobuf tags set the wire layout, not declaration order, so DuelId stays tag 1 even though
	/// it is declared last.
	/// </summary>
	[ProtoContract]
	public class DuelReplay
	{
		/* 2 */ [ProtoMember(2)]
		public H.HO Ghost;
		/* 3 */ [ProtoMember(3)]
		[XmlAttribute]
		public string OpponentNick;
		/* 4 */ [ProtoMember(4)]
		[XmlAttribute]
		public int Score;
		/* 5 */ [ProtoMember(5)]
		[XmlAttribute]
		public int Duration;
		/* 6 */ [ProtoMember(6)]
		[XmlAttribute]
		public int Stars;
		/* 1 */ [ProtoMember(1)]
		[XmlAttribute]
		public int DuelId;
	}
}
