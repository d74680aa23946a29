using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// An app-store product. A bundle grants the items and products it refers to; FbObjectId is the
/// product's object on Facebook (web player), empty when it is not sold there.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(XmlInAppVoucher))]
[XmlType("Product")]
public class XmlInAppProduct : XmlInAppItem
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string FbObjectId = string.Empty;
	[ProtoMember(2)]
	[XmlArray("ItemRefs"), XmlArrayItem("ItemRef")]
	public XmlItemRef[] ItemRefs;
	[ProtoMember(3)]
	[XmlArray("ProductRefs"), XmlArrayItem("ProductRef")]
	public XmlProductRef[] ProductRefs;
}
