using System.Xml.Serialization;

/// <summary>
/// One version of the version history. Bundles lists the bundles that changed in this version;
/// Mandatory marks a version every client must reach, MainBundle one that needs a new client
/// (restart). Servers, when given, replace the package's game servers.
/// </summary>
[XmlType("Version")]
public class XmlVersion {

	[XmlAttribute]
	public int Id;

	[XmlAttribute]
	public bool Mandatory;

	[XmlAttribute]
	public bool MainBundle;

	[XmlArray]
	[XmlArrayItem("Bundle")]
	public XmlBundle[] Bundles = new XmlBundle[0];

	[XmlArray]
	[XmlArrayItem("Server")]
	public XmlAppServer[] Servers;
}
