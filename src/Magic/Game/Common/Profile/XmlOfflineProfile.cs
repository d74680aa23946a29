/*
 * Serializable offline profile: a nickname, a received flag, and achievements created along with
 * it. The parameterless constructor is for deserialization. IsDefaultProfile marks the
 * "DefaultUser" placeholder that OfflineProfileStore renames.
 */
using System.Xml.Serialization;

using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[ProtoContract]
	[XmlType("OfflineProfile")]
	public class XmlOfflineProfile
	{
		[ProtoMember(2)]
		public string Nickname;

		[ProtoMember(3)]
		public bool ReceivedAchievements;

		[ProtoMember(1)]
		public XmlAchievements Achievements = new XmlAchievements();

		public XmlOfflineProfile()
		{
		}

		public XmlOfflineProfile(string nickname)
		{
			Nickname = nickname;
		}

		[XmlIgnore]
		public bool IsDefaultProfile
		{
			get { return Nickname == "DefaultUser"; }
		}
	}
}
