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

	public XmlGameSettingsBase GameSettings;
}
