using System.Xml.Serialization;

/// <summary>
/// One bundle of a version in the version history: where to download it and its size in bytes.
/// </summary>
[XmlType("Bundle")]
public class XmlBundle {

	[XmlAttribute]
	public string Name;

	[XmlAttribute]
	public string UrlLive;

	[XmlAttribute]
	public string UrlTest;

	[XmlAttribute]
	public long Size;
}
