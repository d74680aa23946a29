/*
 * Bike economy record: id, curve-straight factor and index, as XML attributes and protobuf fields
 * 1 to 3.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlEconomyBike {
    [ProtoMember(1)]
    [XmlAttribute]
    public string Id;
    [ProtoMember(2)]
    [XmlAttribute]
    public float CurveStraightFactor;
    [ProtoMember(3)]
    [XmlAttribute]
    public int Index;
}
