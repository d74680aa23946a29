/*
 * Protobuf-serialized list of name/value attributes attached to a string sheet, with a check of
 * those attributes against a filter dictionary.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace App2
{
	[ProtoBuf.ProtoContract]
	internal class StringAttributes
	{
		[ProtoBuf.ProtoContract]
		public class StringAttribute
		{
			[ProtoBuf.ProtoMember(1)]
			public string Name;

			[ProtoBuf.ProtoMember(2)]
			public string Value;
		}

		[ProtoBuf.ProtoMember(1)]
		public List<StringAttributes.StringAttribute> Entries = new List<StringAttributes.StringAttribute>();

		public void AddAttribute(string l, string m)
		{
			this.Entries.Add(new StringAttributes.StringAttribute
			{
				Name = l,
				Value = m
			});
		}

		/// <summary>
		/// An entry whose name is absent from the filter is ignored, and the value "*" matches
		/// anything. Any other value needs a non-empty, exactly equal filter value. For example,
		/// entries platform=ios and lang=* against the filter {platform: android} give false, and
		/// against {platform: ios, lang: ""} give true. With no entries the result is true.
		/// </summary>
		public bool IsCompatible(Dictionary<string, string> l)
		{
			foreach (StringAttributes.StringAttribute current in this.Entries)
			{
				string text;
				if (l.TryGetValue(current.Name, out text))
				{
					if (!current.Value.Equals("*"))
					{
						if (string.IsNullOrEmpty(text))
						{
							Core.Logger.a("StringAttributes.IsCompatible: filterValue is empty for " + current.Name, null);
							return false;
						}
						if (!text.Equals(current.Value))
						{
							return false;
						}
					}
				}
			}
			return true;
		}
	}
}
