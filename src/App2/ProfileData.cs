using System.Collections.Generic;
using ProtoBuf;

namespace App2 {

	/// <summary>
	/// An archive of named files (live assets, developer profile) that override bundle content.
	/// </summary>
	[ProtoContract]
	public class ProfileData {

		[ProtoContract]
		public class Entry {

			[ProtoMember(1)]
			public string Name;

			[ProtoMember(2)]
			public byte[] Data;
		}

		[ProtoMember(1)]
		public List<Entry> Entries = new List<Entry>();

		public ProfileData() {
		}

		/// <summary>
		/// The data of the first entry with that name, or null.
		/// </summary>
		public byte[] A(string name) {
			if (this.Entries == null) {
				return null;
			}
			foreach (Entry entry in this.Entries) {
				if (entry.Name == name) {
					return entry.Data;
				}
			}
			return null;
		}
	}
}
