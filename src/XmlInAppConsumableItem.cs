using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// One item a voucher credits: Value is the amount as text, parsed when the voucher is redeemed.
/// </summary>
[ProtoContract]
[XmlType("ConsumableItem")]
public class XmlInAppConsumableItem
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
	[ProtoMember(2)]
	[XmlAttribute]
	public string Value;
}
