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
