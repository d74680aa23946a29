/*
 * Carries ad group data for XML and protobuf-net serialization; the ProtoMember numbers identify
 * fields in binary data.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
[XmlType("XmlAdGroup"),ProtoContract]
public class XmlAdGroup
{
	/// <summary>
	/// U and V bounds default to 0 and 1, the full range.
	/// </summary>
	[ProtoMember(1),XmlAttribute]
	public float AdrectU0;
	[ProtoMember(2),XmlAttribute]
	public float AdrectU1 = 1f;
	[ProtoMember(3),XmlAttribute]
	public float AdrectV0;
	[ProtoMember(4),XmlAttribute]
	public float AdrectV1 = 1f;
	[ProtoMember(5),XmlArray]
	public List<string> Editions;
	[XmlAttribute,ProtoMember(6, IsRequired = true)]
	public int Id = -1;
	[ProtoMember(7),XmlAttribute]
	public string Name;
	[XmlAttribute,ProtoMember(8)]
	public bool Removeable;
	/// <summary>
	/// Slots starts empty; Editions and Textures stay null until assigned.
	/// </summary>
	[ProtoMember(9),XmlArray]
	public List<XmlAdSlot> Slots = new List<XmlAdSlot>();
	[ProtoMember(10),XmlArray]
	public List<string> Textures;
}
