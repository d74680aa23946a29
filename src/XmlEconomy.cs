/*
 * Describes the economy config section, which both protobuf (contract name "n") and XML serialize.
 * It holds lists of armors, items and bikes alongside numeric tuning values such as friction and
 * finish-gift settings.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;

[ProtoContract(Name = "n")]
[XmlType("Economy")]
public class XmlEconomy : XmlSection
{
	[ProtoMember(1)]
	[XmlArray("Armors"), XmlArrayItem("Armor")]
	public List<XmlEconomyArmor> Armors = new List<XmlEconomyArmor>();
	[ProtoMember(2)]
	[XmlArray("Items"), XmlArrayItem("Item")]
	public List<XmlEconomyItem> Items = new List<XmlEconomyItem>(0);
	[ProtoMember(3)]
	[XmlAttribute]
	public int StopFriction;
	/// <summary>
	/// This field has no initializer, so it stays null unless the serialized data supplies an
	/// inventory.
	/// </summary>
	[ProtoMember(4)]
	public Ads.ItemCounts InitialInventory;
	[ProtoMember(5)]
	[XmlAttribute]
	public int SponsoredRankPercentage = 0;
	[ProtoMember(6)]
	[XmlAttribute]
	public double FinishGiftKm0 = 0;
	[ProtoMember(7)]
	[XmlAttribute]
	public double FinishGiftDecay;
	[ProtoMember(8)]
	[XmlAttribute]
	public int StartFriction;
	[ProtoMember(9)]
	[XmlArray("Bikes")]
	[XmlArrayItem("Bike")]
	public List<XmlEconomyBike> Bikes = new List<XmlEconomyBike>();
}
