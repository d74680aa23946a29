[System.Xml.Serialization.XmlType("ProjectOptionsGame")]
public class XmlProjectOptionsGame : XmlSection
{
	/// <summary>
	/// Edition used by the main menu.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public string Edition; // edition to use in the main menu
}
