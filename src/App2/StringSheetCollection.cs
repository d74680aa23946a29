/*
 * Protobuf root object holding every string sheet, as read from Serialized.bytes.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace App2
{
	[ProtoBuf.ProtoContract]
	internal class StringSheetCollection
	{
		[ProtoBuf.ProtoMember(1)]
		public List<StringSheet> Sheets = new List<StringSheet>();
	}
}
