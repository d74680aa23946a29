/*
 * One protobuf-serialized sheet: the attributes that decide when it applies and its key-to-text
 * translations.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace App2
{
	[ProtoBuf.ProtoContract]
	internal class StringSheet
	{
		[ProtoBuf.ProtoMember(1)]
		public StringAttributes Attributes = new StringAttributes();

		[ProtoBuf.ProtoMember(2)]
		public Dictionary<string, string> Translations = new Dictionary<string, string>();
	}
}
