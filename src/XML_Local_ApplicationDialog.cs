/*
 * Per-user editor state for building and running the application, stored as a project section. It
 * holds the chosen platform, package and build config name, UI toggles, simulation values, the
 * user's own build configs and the effective XmlLocalSettingsApp. The chosen config name is looked
 * up in two places: the user's BuildConfigUser array, and the shared array of the
 * XmlLocalSettingsAppShared section.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Core;
using ProtoBuf;

[XmlType("ProjectSectionApplication")]
[ProtoContract(Name = "a")]
public class XmlLocalSettingsDialogApp : XmlSection
{
	[ProtoMember(1)]
	public bool[] BsAndroidBuildSubtarget;

	/// <summary>
	/// Required so the platform is always written and loading never falls back to the
	/// StandaloneWindows initializer.
	/// </summary>
	[ProtoMember(2, IsRequired = true)]
	public MagicBuildTarget BsPlatform = MagicBuildTarget.StandaloneWindows;

	[ProtoMember(3)]
	public string BsSelectedPackage;

	[ProtoMember(4)]
	public bool BsToggleBuild;

	[ProtoMember(5)]
	public bool BsToggleChangedBundles;

	[ProtoMember(6)]
	public bool BsToggleLoading;

	[ProtoMember(7, IsRequired = true)]
	public bool BsTogglePackage = true;

	[ProtoMember(8)]
	public bool BsTogglePlatform;

	[ProtoMember(9, IsRequired = true)]
	[XmlArray]
	public List<string> BsUnchangedBundles = new List<string>();

	[ProtoMember(10)]
	public string BuildConfig;

	[ProtoMember(11)]
	public XmlBuildConfigArray BuildConfigUser = new XmlBuildConfigArray();

	[ProtoMember(12, IsRequired = true)]
	public int GsEditorMainBundleVersion = 1;

	[ProtoMember(13)]
	public bool GsGuiDebugBorder;

	[ProtoMember(14)]
	public bool GsGuiDebugText;

	[ProtoMember(15)]
	public bool GsGuiHide;

	[ProtoMember(16)]
	public string GsSimulateInvalidBundles;

	[ProtoMember(17)]
	public float GsSimulateLoadDelay;

	[ProtoMember(18)]
	public float GsSimulateNetworkDelay;

	[ProtoMember(19)]
	public bool GsToggleGui;

	[ProtoMember(20)]
	public bool GsToggleLogCategories;

	[ProtoMember(21)]
	public bool GsToggleRuntimeFlags;

	[ProtoMember(22)]
	public XmlLocalSettingsApp Settings = new XmlLocalSettingsApp();

	[ProtoMember(23)]
	public bool ToggleBuildSettings;

	[ProtoMember(24)]
	public bool ToggleGameSettings;

	[ProtoMember(25)]
	public bool GsHudDebugBorder;

	[ProtoMember(26)]
	public bool ToggleBuildSceneOptimizations;

	[ProtoMember(27)]
	public bool ToggleBuildDevOptions;

	/// <summary>
	/// Looks up the config named BuildConfig in the shared section, which is fetched from
	/// ProjectConfig on every call. Nothing is created, so an unknown name returns null.
	/// </summary>
	public XmlBuildConfig GetBuildConfigShared()
	{
		return ProjectConfig
			.GetProjectSection<XmlLocalSettingsAppShared>()
			.BuildConfigShared
			.GetBuildConfig(this.BuildConfig);
	}

    /// <summary>
    /// Same lookup in the user's own configs, also returning null for an unknown name.
    /// </summary>
    public XmlBuildConfig GetBuildConfigUser()
    {
        return BuildConfigUser.GetBuildConfig(BuildConfig);
    }
}

/// <summary>
/// Holds the build configs shared across the project, separate from per-user dialog state.
/// </summary>
[XmlType("ProjectSectionApplicationShared")]
[ProtoContract(Name = "b")]
public class XmlLocalSettingsAppShared : XmlSection
{
	[ProtoMember(1)]
	public XmlBuildConfigArray BuildConfigShared = new XmlBuildConfigArray();
}
