/*
 * Base of the two bundle kinds, with protobuf subtype tags 4 for scene bundles and 5 for asset
 * bundles. Id, Dependency and Platforms are serialized. Dependents is excluded from XML and has no
 * protobuf member, so it lives only in memory and starts null.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography;
using ProtoBuf;


[ProtoBuf.ProtoContract]
[ProtoBuf.ProtoInclude (4, typeof (XmlAppSceneBundle))]
[ProtoBuf.ProtoInclude (5, typeof (XmlAppAssetBundle))]
public abstract class XmlAppBundle {

	[ProtoMember(1)]
	[XmlAttribute("Dependency")]
	public string Dependency;

	[ProtoMember(2)]
	[XmlAttribute]
	public string Id;

	[ProtoMember(3)]
	[XmlArray]
	[XmlArrayItem("Platform")]
	public MagicBuildTarget[] Platforms;

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////

	[XmlIgnore]
	public List<XmlAppBundle> Dependents = null;

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////

	public bool IsPlatformSupported(MagicBuildTarget buildTarget) {
		// With no Platforms list every build target is supported; an empty list supports none.
		if (Platforms == null) {
			return true;
		}
		return Platforms.Contains(buildTarget);
	}
}
