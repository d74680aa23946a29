/*
 * Armor economy record: maximum, per-crash, per-credit and per-hour health points, a threshold and
 * an id, as XML attributes and protobuf fields 1 to 6.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlEconomyArmor {
    [ProtoMember(1)]
    [XmlAttribute]
    public int HealthPointsMax;
    [ProtoMember(2)]
    [XmlAttribute]
    public int HealthPointsPerCrash;
    [ProtoMember(3)]
    [XmlAttribute]
    public int HealthPointsPerCredit;
    [ProtoMember(4)]
    [XmlAttribute]
    public int HealthPointsPerHour;
    [ProtoMember(5)]
    [XmlAttribute]
    public int HealthPointsThreshold;
    [ProtoMember(6)]
    [XmlAttribute]
    public string Id;
}
