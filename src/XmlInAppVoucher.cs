using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// A consumable product whose purchase is redeemed into the listed items (for example coins).
/// </summary>
[ProtoContract]
[XmlType("Voucher")]
public class XmlInAppVoucher : XmlInAppProduct
{
	[ProtoMember(1)]
	[XmlArray("ConsumableItems"), XmlArrayItem("ConsumableItem")]
	public XmlInAppConsumableItem[] ConsumableItems = new XmlInAppConsumableItem[0];
}
