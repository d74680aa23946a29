/*
 * Build and game settings, plus the named build configs that can override them.
 * XmlLocalSettingsApp holds concrete values; XmlBuildConfigSettings holds the same settings as
 * optional values. ApplyBuildConfig merges a user config and a shared config into
 * XmlLocalSettingsApp, field by field. For each field the shared value wins, then the user value,
 * then false, 0 or null. XmlBuildConfigArray finds configs by name and can append a missing one.
 * Both settings classes can switch runtime flags on by their position in the DebugFlags enum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App2;
using Core;
using ProtoBuf;
using UnityEngine;

[XmlType("ApplicationSettings")]
[ProtoContract]
public class XmlLocalSettingsApp
{
	/// <summary>
	/// Tags are out of numeric order; the tag, not the declaration order, identifies each value in
	/// stored data.
	/// </summary>
	[ProtoMember(2)]
	public bool BsBuildCreateNewVersion;

	/// <summary>
	/// IsRequired makes protobuf-net write the value even when it equals the type default, so a
	/// stored false loads as false instead of being replaced by this true initializer.
	/// </summary>
	[ProtoMember(3, IsRequired = true)]
	public bool BsBuildMandatoryVersion = true;

	[ProtoMember(4)]
	public bool BsBuildObfuscate;

	[ProtoMember(5)]
	public string BsBuildVersionPath;

	/// <summary>
	/// Required so that a stored 0 survives loading in the editor, where the constructor would
	/// otherwise leave 99.
	/// </summary>
	[ProtoMember(18, IsRequired = true)]
	public int BsBundleLevel;

	[ProtoMember(1, IsRequired = true)]
	public int BsBundleSelection;

	[ProtoMember(6)]
	public bool BsDevBuild;

	[ProtoMember(7)]
	public bool BsEmptyBundles;

	[ProtoMember(8)]
	public bool BsEmulationBuild;

	[ProtoMember(20)]
	public bool BsEnableLodRenderers;

	[ProtoMember(9)]
	public bool BsProfiling;

	[ProtoMember(21)]
	public int BsTextureAtlasSize;

	[ProtoMember(13)]
	public bool[] GsRuntimeFlags;

	[ProtoMember(14)]
	public int[] GsRuntimeGroups;

	[ProtoMember(10, IsRequired = true)]
	public bool BsVersionWithChangedMainPackage = true;

	[ProtoMember(11, IsRequired = true)]
	public bool GsEnableUpdateManager = true;

	[ProtoMember(12)]
	public bool[] GsLogCategories = new bool[0];

	/// <summary>
	/// Required for the same reason as BsBundleLevel: in the editor the constructor sets 1, which
	/// would otherwise replace a stored 0.
	/// </summary>
	[ProtoMember(15, IsRequired = true)]
	public int GsServer;

	[ProtoMember(16, IsRequired = true)]
	public int GsUpdateServer;

    /// <summary>
    /// Written to XML under the element name BsBuildBundles; ApplyBuildConfig does not copy it.
    /// </summary>
    [ProtoMember(19)]
    [XmlElement("BsBuildBundles")]
    public bool ObsoleteBsBuildBundles;

	[ProtoMember(17)]
	public int[] RuntimeFlagsGroup;

	/// <summary>
	/// In the editor, the update manager is off, server index 1 and update server 0 are chosen, and
	/// the bundle level is 99. Outside the editor the field initializers apply.
	/// </summary>
	public XmlLocalSettingsApp()
	{
		if (Application.isEditor)
		{
            this.GsEnableUpdateManager = false;
            this.GsUpdateServer = 0;
            this.GsServer = 1;
            this.BsBundleLevel = 99; // select everything when running/testing from editor
		}
	}

	/// <summary>
	/// Overwrites every merged field, so editor defaults and true initializers do not survive. If
	/// neither config sets BsBundleLevel it becomes 0, not 99. RuntimeFlagsGroup is taken from the
	/// argument as is. Both settings arguments must be non-null.
	/// </summary>
	public void ApplyBuildConfig(XmlBuildConfigSettings settingsUser, XmlBuildConfigSettings settingsShared, int[] runtimeFlagsGroup)
	{
		RuntimeFlagsGroup = runtimeFlagsGroup;
		this.BsBundleSelection = combine(settingsUser.BsBundleSelection, settingsShared.BsBundleSelection);
		this.BsBuildCreateNewVersion = combine(settingsUser.BsBuildCreateNewVersion, settingsShared.BsBuildCreateNewVersion);
		this.BsBuildMandatoryVersion = combine(settingsUser.BsBuildMandatoryVersion, settingsShared.BsBuildMandatoryVersion);
		this.BsBuildObfuscate = combine(settingsUser.BsBuildObfuscate, settingsShared.BsBuildObfuscate);
		this.BsEmulationBuild = combine(settingsUser.BsEmulationBuild, settingsShared.BsEmulationBuild);
		this.BsProfiling = combine(settingsUser.BsProfiling, settingsShared.BsProfiling);
		this.BsDevBuild = combine(settingsUser.BsDevBuild, settingsShared.BsDevBuild);
		this.BsVersionWithChangedMainPackage = combine(settingsUser.BsVersionWithChangedMainPackage, settingsShared.BsVersionWithChangedMainPackage);
		this.BsBuildVersionPath = combine(settingsUser.BsBuildVersionPath, settingsShared.BsBuildVersionPath);
		this.BsEmptyBundles = combine(settingsUser.BsEmptyBundles, settingsShared.BsEmptyBundles);
		this.BsBundleLevel = combine(settingsUser.BsBundleLevel, settingsShared.BsBundleLevel);
		this.GsEnableUpdateManager = combine(settingsUser.GsEnableUpdateManager, settingsShared.GsEnableUpdateManager);
		this.GsLogCategories = combine(settingsUser.GsLogCategories, settingsShared.GsLogCategories);
		this.GsRuntimeFlags = combine(settingsUser.GsRuntimeFlags, settingsShared.GsRuntimeFlags);
		this.GsRuntimeGroups = combine(settingsUser.GsRuntimeGroups, settingsShared.GsRuntimeGroups);
		this.GsServer = combine(settingsUser.GsServer, settingsShared.GsServer);
		this.GsUpdateServer = combine(settingsUser.GsUpdateServer, settingsShared.GsUpdateServer);
        this.BsEnableLodRenderers = combine(settingsUser.BsEnableLodRenderers, settingsShared.BsEnableLodRenderers);
        this.BsTextureAtlasSize = combine(settingsUser.BsTextureAtlasSize, settingsShared.BsTextureAtlasSize);
	}

	/// <summary>
	/// sets the runtime flags that are enabled for building
	/// other flags are kept as is (or disabled if disableAllOther set)
	/// </summary>
	public void SetRuntimeFlags(IEnumerable<DebugFlags> enabledFlags, bool disableAllOther = false)
	{
		// Index i stands for the i-th value in Enum.GetValues order, not for the flag's numeric
		// value.
		var values = System.Enum.GetValues(typeof (DebugFlags));

		// The stored array is reused only when its length matches the enum's count; otherwise, or
		// when disableAllOther is set, every flag starts off.
		if (disableAllOther || GsRuntimeFlags == null || GsRuntimeFlags.Length != values.Length)
		{
			// everything off
			this.GsRuntimeFlags = new bool[values.Length];
		}

		// override for flags with specified state
		for (int i = 0; i < values.Length; i++)
		{
			var flag = (DebugFlags)values.GetValue(i);
			// Only ever turns flags on. With three flags, stored [false,true,false] and only the
			// first enabled gives [true,true,false], or [true,false,false] with disableAllOther.
			// enabledFlags is searched once per enum value, so it must be enumerable more than
			// once.
			if (enabledFlags.Contains(flag))
			{
				this.GsRuntimeFlags[i] = true;
			}
		}
	}

	#region combine functions of combining overriding build config with local application config
	/// <summary>
	/// The shared string wins even when the user's is set; the result is null only when both are
	/// null.
	/// </summary>
	private string combine(string userLocalVal, string sharedVal)
	{
		return sharedVal ?? userLocalVal;
	}

	private bool combine(ProtoNullable<bool> userLocalVal, ProtoNullable<bool> sharedVal)
	{
		return combine(userLocalVal, sharedVal, false);
	}

	private int combine(ProtoNullable<int> userLocalVal, ProtoNullable<int> sharedVal)
	{
		return combine(userLocalVal, sharedVal, 0);
	}

	private bool[] combine(ProtoNullable<bool>[] userLocalVal, ProtoNullable<bool>[] sharedVal)
	{
		return combine(userLocalVal, sharedVal, false);
	}

	private int[] combine(ProtoNullable<int>[] userLocalVal, ProtoNullable<int>[] sharedVal)
	{
		return combine(userLocalVal, sharedVal, 0);
	}

	/// <summary>
	/// Merges element by element up to the longer array's length; where only one array reaches an
	/// index, that array alone decides it. For example, user [true,false] and shared [no
	/// value,true,false] give [true,true,false]. Both null gives null, while two empty arrays give
	/// an empty array.
	/// </summary>
	private T[] combine<T>(ProtoNullable<T>[] userLocalVal, ProtoNullable<T>[] sharedVal, T noValue) where T : struct
	{
		if (userLocalVal == null && sharedVal == null)
		{
			return null;
		}

		int length;
		if (userLocalVal != null && sharedVal != null)
		{
			length = userLocalVal.Length > sharedVal.Length ? userLocalVal.Length : sharedVal.Length;
		}
		else if (userLocalVal != null)
		{
			length = userLocalVal.Length;
		}
		else
		{
			length = sharedVal.Length;
		}
		var result = new T[length];

		for (int i = 0; i < length; i++)
		{
			if (userLocalVal != null && sharedVal != null && i < userLocalVal.Length && i < sharedVal.Length)
			{
				result[i] = combine(userLocalVal[i], sharedVal[i], noValue);
			}
			else if (userLocalVal != null && i < userLocalVal.Length)
			{
				result[i] = combine(userLocalVal[i], ProtoNullable<T>.Empty, noValue);
			}
			else
			{
				// Reaching this branch means the user array is null or too short, so the shared
				// array must cover index i.
				Logger.Assert(sharedVal != null);
				result[i] = combine(ProtoNullable<T>.Empty, sharedVal[i], noValue);
			}
		}

		return result;
	}

	/// <summary>
	/// Precedence is shared value, then user value, then noValue.
	/// </summary>
	private T combine<T>(ProtoNullable<T> userLocalVal, ProtoNullable<T> sharedVal, T noValue) where T : struct
	{
		if (sharedVal.HasValue)
		{
			return sharedVal.GetValue();
		}

		if (userLocalVal.HasValue)
		{
			return userLocalVal.GetValue();
		}

		return noValue;
	}

	/// <summary>
	/// Same precedence as the ProtoNullable overload, applied to standard nullable values.
	/// </summary>
	private T combine<T>(T? userLocalVal, T? sharedVal, T noValue) where T : struct
	{
		if (sharedVal.HasValue)
		{
			return sharedVal.Value;
		}

		if (userLocalVal.HasValue)
		{
			return userLocalVal.Value;
		}

		return noValue;
	}
	#endregion
}

[XmlType("BuildConfig")]
[ProtoContract]
public class XmlBuildConfig
{
	[ProtoMember(1)]
	public string Name;

	[ProtoMember(2)]
	public XmlBuildConfigSettings Settings = new XmlBuildConfigSettings();
}

[XmlType("BuildConfigArray")]
[ProtoContract]
public class XmlBuildConfigArray
{
	[ProtoMember(1)]
	public XmlBuildConfig[] Configs = new XmlBuildConfig[0];

    /// <summary>
    /// Returns the first config whose Name equals name, or null when none matches and
    /// createIfNotExisting is false. A created config is appended by rebuilding Configs, so
    /// references to the old array do not see it.
    /// </summary>
    public XmlBuildConfig GetBuildConfig(string name, bool createIfNotExisting = false)
    {
        var config = Configs.Where(c => c.Name.Equals(name)).FirstOrDefault();

        if (!createIfNotExisting || config != null)
        {
            return config;
        }

        var result = new XmlBuildConfig() { Name = name };
        var configs = Configs.ToList();
        configs.Add(result);
        Configs = configs.ToArray();
        return result;
    }
}

/// <summary>
/// Each field may hold no value, in which case this config leaves the setting to the other config
/// or to the fallback in ApplyBuildConfig.
/// </summary>
[ProtoContract]
[XmlType("BuildConfigSettings")]
public class XmlBuildConfigSettings
{
    [ProtoMember(2)]
    public ProtoNullable<bool> BsBuildCreateNewVersion;

    [ProtoMember(3)]
    public ProtoNullable<bool> BsBuildMandatoryVersion;

    [ProtoMember(4)]
    public ProtoNullable<bool> BsBuildObfuscate;

    [ProtoMember(5)]
    public string BsBuildVersionPath;

    [ProtoMember(17)]
    public ProtoNullable<int> BsBundleLevel;

    [ProtoMember(1)]
    public ProtoNullable<int> BsBundleSelection;

    [ProtoMember(6)]
    public ProtoNullable<bool> BsDevBuild;

    [ProtoMember(7)]
    public ProtoNullable<bool> BsEmptyBundles;

    [ProtoMember(8)]
    public ProtoNullable<bool> BsEmulationBuild;

    [ProtoMember(20)]
    public ProtoNullable<bool> BsEnableLodRenderers;

    [ProtoMember(9)]
    public ProtoNullable<bool> BsProfiling;

    [ProtoMember(21)]
    public ProtoNullable<int> BsTextureAtlasSize;

    [ProtoMember(10)]
    public ProtoNullable<bool> BsVersionWithChangedMainPackage;

    [ProtoMember(11)]
    public ProtoNullable<bool> GsEnableUpdateManager;

    /// <summary>
    /// Arrays start empty rather than null, so merging with an unset side yields the other side's
    /// length.
    /// </summary>
    [ProtoMember(12)]
    public ProtoNullable<bool>[] GsLogCategories = new ProtoNullable<bool>[0];

    [ProtoMember(15)]
    public ProtoNullable<int> GsServer;

    [ProtoMember(13)]
    public ProtoNullable<bool>[] GsRuntimeFlags = new ProtoNullable<bool>[0];

    [ProtoMember(14)]
    public ProtoNullable<int>[] GsRuntimeGroups = new ProtoNullable<int>[0];

    [ProtoMember(16)]
    public ProtoNullable<int> GsUpdateServer;

    [ProtoMember(18)]
    [XmlElement("BsBuildBundles")]
    public ProtoNullable<bool> ObsoleteBsBuildBundles;

    /// <summary>
    /// sets the runtime flags that are enabled for building
    /// </summary>
    public void SetRuntimeFlags(IEnumerable<DebugFlags> enabledFlags)
    {
        var values = System.Enum.GetValues(typeof (DebugFlags));

        // Always starts from a new array sized to DebugFlags, so earlier entries are discarded and
        // only the enabled flags are given true.
        GsRuntimeFlags = new ProtoNullable<bool>[values.Length];

        // override for flags with specified state
        for (int i = 0; i < values.Length; i++)
        {
            if (enabledFlags.Contains((DebugFlags) values.GetValue(i)))
            {
                // if set again use it
                GsRuntimeFlags[i].SetValue(true);
            }
        }
    }
}
