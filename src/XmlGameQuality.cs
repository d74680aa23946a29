/*
 * Adds UseLowMaterial to the app quality settings. It defaults to -1 when the data leaves it
 * unset.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("GameQuality")]
[XmlDynamicType]
public class XmlGameQuality : XmlAppQuality
{
	[ProtoMember(1)]
	[XmlAttribute]
	public int UseLowMaterial = -1;
}
