using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// An item of the shop. Items bought with coins are ADDITIONAL; XmlInAppProduct adds what the app
/// store sells. Requires names the item that has to be owned first (levels are unlocked in order).
/// Field numbers below are the protobuf wire tags; keep them stable.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(XmlInAppProduct))]
[XmlType("Item")]
public class XmlInAppItem
{
	public enum InAppType
	{
		CONSUMABLE,
		NON_CONSUMABLE,
		BUNDLE_NON_CONSUMABLE,
		ADDITIONAL
	}

	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
	[ProtoMember(2)]
	[XmlAttribute]
	public string Image = string.Empty;
	[ProtoMember(3)]
	[XmlAttribute]
	public InAppType Type;
	[ProtoMember(4)]
	[XmlAttribute]
	public bool HideInShop;
	[ProtoMember(5)]
	[XmlAttribute]
	public string Requires;
}
