/*
 * Serialized container for ProfileStore: the login profiles plus CurrentProfile, the index of the
 * selected one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	[XmlType("Profiles")]
	[ProtoContract(Name = "e")]
	public class XmlProfiles : XmlSection
	{
		[XmlAttribute]
		[ProtoMember(1)]
		public int CurrentProfile;

		[ProtoMember(2)]
		public List<XmlProfile> ProfilList;
	}
}
