/*
 * Item economy record of credits, id and level; the protobuf tags, not the declaration order, fix
 * field order.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlEconomyItem {
    [ProtoMember(2)]
    [XmlAttribute]
    public int Credits;
    [ProtoMember(1)]
    [XmlAttribute]
    public string Id;
    [ProtoMember(3)]
    [XmlAttribute]
    public int Level;
}
