/*
 * References a bundle by Id and decides how it is deployed for a build target. GetBundle looks the
 * Id up in the AppSectionBundles section of the app config, so that config must be loaded first.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ProtoBuf;
using App.Configuration;

[ProtoContract]
public class XmlAppBundleImport { 

	public enum DeployType : int {
		DEFAULT = 0,
		PRECACHED = 1,
		ONDEMAND = 2,
		LOCALFILE = 3
	}

	///////////////////////////////////////////////////////////////////////////

	[ProtoMember(1)]
	[XmlText]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute("DeployType")]
	public DeployType Type;

	[ProtoMember(3)]
	[XmlAttribute("BundleLevel")]
	public int BundleLevel;

	///////////////////////////////////////////////////////////////////////////

	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget) {
		// If the section is missing, GetSection logs and returns null, and the call on it then
		// throws.
		XmlAppSectionBundles bundles = AppConfigLoader.GetSection<XmlAppSectionBundles>();
		return bundles.GetBundle(buildTarget, Id);
	}

	public DeployType GetDeployType(MagicBuildTarget buildTarget) {
		// An explicit deploy type wins. DEFAULT falls through to per-target rules: ActivePlatform
		// and WebPlayerStreamed give ONDEMAND, the three standalone desktop targets give
		// LOCALFILE, and anything else gives PRECACHED. E.g. DEFAULT for StandaloneLinux yields
		// LOCALFILE.
		if(Type != XmlAppBundleImport.DeployType.DEFAULT) {
			return Type;
		}

		if(buildTarget == MagicBuildTarget.ActivePlatform) return DeployType.ONDEMAND;
		if(buildTarget == MagicBuildTarget.WebPlayerStreamed) return DeployType.ONDEMAND;

		// Specic end target...
		// Deploy to local file when we export for PC..
		if(buildTarget == MagicBuildTarget.StandaloneWindows ||
			buildTarget == MagicBuildTarget.StandaloneOSXIntel ||
			buildTarget == MagicBuildTarget.StandaloneLinux) {
			return DeployType.LOCALFILE;
		}

		return DeployType.PRECACHED;
	}

	///////////////////////////////////////////////////////////////////////////
}
