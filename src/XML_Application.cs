/*
 * Data classes describing an application package, each shaped for both XmlSerializer (through the
 * Xml attributes) and protobuf-net (through the ProtoMember tags). XmlAppPackage gathers scripts,
 * file mappings, servers, build constants, game settings and bundle and scene imports. GetBundles
 * resolves the package's bundle imports for one build target against the bundle definitions in the
 * XmlAppSectionBundles config section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App.Configuration;
using Core;
using ProtoBuf;

/// <summary>
/// Each ProtoMember number identifies its field in stored protobuf data, so the numbers in these
/// classes must not be changed or reused once data exists.
/// </summary>
[XmlType("PreprocessorScript")]
[ProtoContract]
public class XmlAppPreprocessorScript
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Args;

	[XmlAttribute]
	[ProtoMember(2)]
	public string FileName;

	[XmlArray]
	[XmlArrayItem("Platform")]
	[ProtoMember(3)]
	public MagicBuildTarget[] Platforms;

	/// <summary>
	/// Starts at BuildStage.Default, which a script keeps when its input gives no Stage.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(4)]
	public BuildStage Stage = BuildStage.Default;
}

[XmlType("FileMapping")]
[ProtoContract]
public class XmlAppFileMapping
{
	public enum FileMappingType
	{
		COPY_AND_CLEAN,

		OVERWRITE_EXISTING,

		PATCH,

		RAWFILE_COPY_AND_CLEAN
	}

	[XmlArray]
	[XmlArrayItem("Platform")]
	[ProtoMember(1)]
	public MagicBuildTarget[] Platforms;

	[XmlAttribute]
	[ProtoMember(2)]
	public string Reference;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Source;

	[XmlAttribute]
	[ProtoMember(4)]
	public BuildStage Stage;

	[XmlAttribute]
	[ProtoMember(5)]
	public string Target;

	[XmlAttribute]
	[ProtoMember(6)]
	public FileMappingType Type;
}

[XmlType("Server")]
[ProtoContract]
public class XmlAppServer
{
	[XmlAttribute]
	[ProtoMember(1)]
	public ServerType Type;

	/// <summary>
	/// XmlText puts the URL list in the element's inner text, while Type stays an attribute on the
	/// same element.
	/// </summary>
	[XmlText]
	[ProtoMember(2)]
	public string UrlList;
}

[XmlType("AndroidSettings")]
[ProtoContract]
public class XmlAppAndroidSettings
{
	[ProtoMember(1)]
	public string Keystore;

	[ProtoMember(2)]
	public string KeystoreAlias;

	[ProtoMember(3)]
	public string KeystorePassword;
}

[XmlType("Preprocessing")]
[ProtoContract]
public class XmlAppPreprocessing
{
	[XmlArray]
	[ProtoMember(1)]
	public XmlAppFileMapping[] FileMappings;

	[ProtoMember(2)]
	[XmlArray]
	[XmlArrayItem("Script")]
	public XmlAppPreprocessorScript[] Scripts;
}

[ProtoContract]
public class XmlBuildConstant
{
	public enum ECondition
	{
		ALWAYS,
		DEVBUILD
	}

	[XmlAttribute]
	[ProtoMember(1)]
	public ECondition Condition;

	[XmlAttribute]
	[ProtoMember(2)]
	public string Id;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Value;
}

[XmlType("Package")]
[ProtoContract]
public class XmlAppPackage
{
	[ProtoMember(1)]
	public XmlAppAndroidSettings AndroidSettings;

	[ProtoMember(2)]
	[XmlArray]
	[XmlArrayItem("BuildConstant")]
	public XmlBuildConstant[] BuildConstants;

	[XmlAttribute]
	[ProtoMember(3)]
	public string BundleUrlLiveAndTest;

	[XmlAttribute]
	[ProtoMember(4)]
	public string BundleUrlDev;

	[ProtoMember(5)]
	[XmlArrayItem("Bundle")]
	[XmlArray]
	public XmlAppBundleImport[] Bundles;

	[ProtoMember(6)]
	public XmlGameSettingsBase GameSettings;

	[XmlArray]
	[XmlArrayItem("Platform")]
	[ProtoMember(7)]
	public MagicBuildTarget[] Platforms;

	[ProtoMember(8)]
	public XmlAppPreprocessing Preprocessing;

	[ProtoMember(9)]
	public string ProductIdentifier;

	[ProtoMember(10)]
	public string ProductName;

	[XmlArrayItem("Scene")]
	[XmlArray]
	[ProtoMember(11)]
	public XmlAppSceneImport[] Scenes;

	[XmlArrayItem("Server")]
	[XmlArray]
	[ProtoMember(12)]
	public XmlAppServer[] Servers;

    /// <summary>
    /// Reads the package id from GameSettings, so GameSettings must be set before this is read.
    /// </summary>
    public string TemplateId
    {
        get
        {
            return GameSettings.PackageId;
        }
    }

    /// <summary>
    /// An import is kept when predicate accepts its deploy type for buildTarget and its BundleLevel
    /// is at most bundleLevel; with bundleLevel 2, imports at levels 0, 1 and 2 pass and level 3
    /// does not. Each kept id is then resolved through XmlAppSectionBundles, and results keep the
    /// order of Bundles.
    /// </summary>
    public IEnumerable<XmlAppBundle> GetBundles(MagicBuildTarget buildTarget, Predicate<XmlAppBundleImport.DeployType> predicate, int bundleLevel)
    {
        var result = new List<XmlAppBundle>();

        // Without imports the result is an empty list rather than null.
        if (Bundles == null)
        {
            return result;
        }

        XmlAppSectionBundles sectionBundles = AppConfigLoader.GetSection<XmlAppSectionBundles>();
        foreach (XmlAppBundleImport bundle in Bundles.Where(l => predicate(l.GetDeployType(buildTarget)) && l.BundleLevel <= bundleLevel))
        {
            var current = sectionBundles.GetBundle(buildTarget, bundle.Id);
            // An id missing from the section is logged under the build category and skipped, so
            // the result can be shorter than the filtered imports.
            if (current == null)
            {
                Logger.Log(LogCat.BUILD, "bundle " + bundle.Id + " not defined in SectionBundles", null);
                continue;
            }
            result.Add(current);
        }

        return result;
    }
}

[ProtoContract]
public class XmlGameSettingsBase
{
    [XmlArrayItem("Edition")]
    [XmlArray]
    [ProtoMember(1)]
	public string[] Editions;

	[XmlAttribute]
	[ProtoMember(2)]
	public string PackageId;

    /// <summary>
    /// returns the first edition if there exists only that one, otherwise null
    /// </summary>
    public string GetDefaultEdition()
    {
        return Editions == null || Editions.Length != 1 ? null : Editions[0];
    }
}
