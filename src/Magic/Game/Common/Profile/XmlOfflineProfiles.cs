/*
 * Serialized container for OfflineProfileStore: the per-nickname offline profiles and the
 * DefaultProfile template that new entries are derived from.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("OfflineProfiles")]
	[ProtoContract(Name = "k")]
	public class XmlOfflineProfiles : XmlSection
	{
		[ProtoMember(2)]
		public XmlOfflineProfile DefaultProfile;

		[ProtoMember(1)]
		public List<XmlOfflineProfile> ProfilList = new List<XmlOfflineProfile>();
	}
}
