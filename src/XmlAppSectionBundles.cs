/*
 * Config section holding every bundle, each XML array item naming its concrete kind as AssetBundle
 * or SceneBundle.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ProtoBuf;


[ProtoBuf.ProtoContract(Name = "3")]
[XmlType("AppSectionBundles")]
public class XmlAppSectionBundles : XmlSection {

	[ProtoMember(1)]
	[XmlArray]
	[XmlArrayItem(typeof(XmlAppAssetBundle), ElementName = "AssetBundle")]
	[XmlArrayItem(typeof(XmlAppSceneBundle), ElementName = "SceneBundle")]
	public XmlAppBundle[] Bundles;

	///////////////////////////////////////////////////////////////////////////

	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string bundleId) {
		// Returns the first bundle whose Id matches exactly and that supports the target, or null
		// if none does. OfType also drops null array entries before x.Id is read.
		return	Bundles
				.OfType<XmlAppBundle>()
				.Where(x => x.Id.Equals(bundleId) && x.IsPlatformSupported(buildTarget))
				.FirstOrDefault();
	}
}
