/*
 * Game-wide identifiers and track lists held as strings, each written both as an XML attribute of
 * the GameSettings element and as a protobuf member. GameId, InAppBillingId and the two HasOffers
 * fields start as null, the others as empty strings.
 */
using ProtoBuf;

/* Do *not* add any sub-dictionaries to this class! */
[System.Xml.Serialization.XmlType("GameSettings")]
[XmlDynamicType]
[ProtoContract]
public class XmlGameSettings : XmlGameSettingsBase
{
	/// <summary>
	/// Protobuf member numbers identify fields in stored data, so changing or reusing one breaks
	/// reading data written earlier.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(1)]
	public string AdMobId = string.Empty;
	
	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(2)]
	public string BonusTracks = string.Empty;
	
	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(3)]
	public string FbAppId = string.Empty;

	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(4)]
	public string FlurryId = string.Empty;

	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(5)]
	public string GameId;

	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(6)]
	public string InAppBillingId;

	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(7)]
	public string PremiumTracks = string.Empty;
	
	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(8)]
	public string PushMessageId = string.Empty;

	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(9)]
	public string RestrictedCountries = string.Empty;

	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(10)]
	public string HasOffersAdvertiserId;

	[System.Xml.Serialization.XmlAttribute]
	[ProtoMember(11)]
	public string HasOffersKey;
}
