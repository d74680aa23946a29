/*
 * Serializable player record of a login profile. Location checks the stored RawLocation against
 * the edition's location ids on every read. It replaces an unknown value and clears OnlineSaved
 * when it does so, so even a read can change the record.
 */
using System.Linq;
using System.Xml.Serialization;

using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("Player")]
	[ProtoContract]
	public class XmlPlayer
	{
		public const int DEFAULT_LOCATION = 1;

		[ProtoMember(2)]
		[XmlAttribute]
		public string Nickname;

		[ProtoMember(3)]
		[XmlAttribute]
		public bool OnlineSaved;

		[ProtoMember(4)]
		[XmlAttribute]
		public string Password;

		[XmlAttribute]
		[ProtoMember(5)]
		public string SocialId;

		[XmlAttribute]
		[ProtoMember(6)]
		public string SocialName;

		[XmlAttribute]
		[ProtoMember(8)]
		public bool ShowAgb;

		[ProtoMember(7)]
		[XmlAttribute]
		public int SocialNetworkType = -1;

		/// <summary>
		/// IsRequired makes protobuf-net write this member even when it holds its default value.
		/// </summary>
		[XmlElement("Location")]
		[ProtoMember(1, IsRequired = true)]
		public int RawLocation = -1;

		[XmlIgnore]
		public int Location
		{
			get
			{
				XmlAppLocation[] locations = global::Startup.SceneState.aM<global::Ads.AppSettings>().edition.Locations;
				if(locations.Length > 0)
				{
					if(locations.Any(location => location.Id == RawLocation))
					{
						return RawLocation;
					}

					System.Random random = new System.Random();
					// Rounding a uniform value over 0..Length-1 favours inner indices. With 3
					// locations, index 1 gets about half of the picks, and indices 0 and 2 about a
					// quarter each.
					int index = (int)UnityEngine.Mathf.Round((float)random.NextDouble() * (locations.Length - 1));
					RawLocation = locations[index].Id;
					OnlineSaved = false;
				}
				else
				{
					// With no locations configured, the value becomes DEFAULT_LOCATION.
					// OnlineSaved is cleared only when that changes the stored value.
					if(RawLocation != DEFAULT_LOCATION)
					{
						OnlineSaved = false;
					}
					RawLocation = DEFAULT_LOCATION;
				}
				return RawLocation;
			}
			set
			{
				RawLocation = value;
			}
		}
	}
}
