// The game's reference from an in-app product or app to an in-app item (missing from the first commit, written from its callers).
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Names an in-app item by its Id.
/// </summary>
[ProtoContract]
[XmlType("ItemRef")]
public class XmlItemRef
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
}
