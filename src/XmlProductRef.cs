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
