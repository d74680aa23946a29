// The game's reference from an in-app product or app to an in-app product (missing from the first commit, written from its callers).
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Names an in-app product by its Id.
/// </summary>
[ProtoContract]
[XmlType("ProductRef")]
public class XmlProductRef
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
}
