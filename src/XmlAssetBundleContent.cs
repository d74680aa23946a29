using System.Xml.Serialization;

/// <summary>
/// A content list: the names of files to load as config sections (root element
/// AssetBundleContent, one Name element per file).
/// </summary>
[XmlType("AssetBundleContent")]
public class XmlAssetBundleContent {

	[XmlElement("Name")]
	public string[] Names = new string[0];
}
