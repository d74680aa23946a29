using System;
using System.Xml.Serialization;

/// <summary>
/// What the build was made from: main bundle version, build id, revision, default edition and the
/// game settings of the package it was built for (Resources "BuildInfo").
/// </summary>
[XmlType("BuildInfo")]
public class XmlBuildInfo {

	[XmlAttribute]
	public int MainBundleVersion;

	[XmlAttribute]
	public Guid BuildId;

	[XmlAttribute]
	public string SvnRevision;

	[XmlAttribute]
	public string DefaultEdition;

	/// <summary>
	/// The update servers of the package the build was made for (live and test, and dev).
	/// </summary>
	[XmlAttribute]
	public string BundleUrlLiveAndTest;

	[XmlAttribute]
	public string BundleUrlDev;

	/// <summary>
	/// The server that hands out developer profiles.
	/// </summary>
	[XmlAttribute]
	public string ProfileExchangeServer;

	public XmlGameSettingsBase GameSettings;
}
