using System.Xml.Serialization;

/// <summary>
/// The update server's list of client versions (root element of the version history file).
/// </summary>
[XmlType("VersionHistory")]
public class XmlVersionHistory {

	[XmlElement("Version")]
	public XmlVersion[] Versions = new XmlVersion[0];
}
