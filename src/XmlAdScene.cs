using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The billboard ads of one scene (Ads/Tracks/&lt;scene&gt;.ad.xml or .ad.protobuf.bytes): its ad
/// groups, each with the slots it fills.
/// </summary>
[XmlType("XmlAdScene"),ProtoContract]
public class XmlAdScene
{
	[ProtoMember(1),XmlArray]
	public List<XmlAdGroup> Groups = new List<XmlAdGroup>();
}
