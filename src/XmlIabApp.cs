using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// An application (matched by the package's ProductIdentifier) and the products and items it sells.
/// FbUrl is where the web player's Facebook product pages lie.
/// </summary>
[ProtoContract]
[XmlType("App")]
public class XmlIabApp
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
	[ProtoMember(2)]
	[XmlAttribute]
	public string FbUrl = string.Empty;
	[ProtoMember(3)]
	[XmlArray("ProductRefs"), XmlArrayItem("ProductRef")]
	public XmlProductRef[] ProductRefs = new XmlProductRef[0];
	[ProtoMember(4)]
	[XmlArray("ItemRefs"), XmlArrayItem("ItemRef")]
	public XmlItemRef[] ItemRefs = new XmlItemRef[0];
}
