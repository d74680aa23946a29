/*
 * Defines the achievements config section read by both XmlSerializer and protobuf-net, made of
 * arrays of collectible, level, tournament, track and triggered entries. Lookups by number compare
 * each entry's string Id with the number's decimal text and return the first match, or null when
 * the array is absent.
 */
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract(Name = "g")]
[XmlType("AppSectionAchievements")]
public class XmlAppSectionAchievements : XmlSection
{
    [ProtoMember(1)]
    [XmlArray]
    public XmlAppCollectibleAchievement[] Collectibles;
    [ProtoMember(2)]
    [XmlArray]
    public XmlAppAchievementLevel[] Levels;
    [ProtoMember(3)]
    [XmlArray]
    public XmlAppTournamentAchievement[] Tournaments;
    [ProtoMember(4)]
    [XmlArray]
    public XmlAppAchievementTrack[] Tracks;
    [ProtoMember(5)]
    [XmlArray]
    public XmlAppTriggeredAchievement[] Triggereds;

    /// <summary>
    /// Example: GetTriggered(7) matches Id "7" but not "07"; a null Triggereds array returns null.
    /// </summary>
    public XmlAppTriggeredAchievement GetTriggered(int id)
    {
        return Triggereds?.FirstOrDefault(l => l.Id.Equals(id.ToString()));
    }

    /// <summary>
    /// Both the id and the weather must match, so one id can have a separate entry for each weather
    /// value.
    /// </summary>
    public XmlAppCollectibleAchievement GetCollectible(int id, int weather)
    {
        return Collectibles?.FirstOrDefault(l => l.Id.Equals(id.ToString()) && l.Weather == weather);
    }

    /// <summary>
    /// Only the Id is compared; Ranking and Rating are left to the caller.
    /// </summary>
    public XmlAppTournamentAchievement GetTournament(int id)
    {
        return Tournaments?.FirstOrDefault(l => l.Id.Equals(id.ToString()));
    }
}

[XmlType("Collectible")]
[ProtoContract]
public class XmlAppCollectibleAchievement
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string Icon;
    [ProtoMember(2)]
    [XmlAttribute]
    public string Id;
    [XmlAttribute]
    [ProtoMember(3)]
    public int Weather;
}

[ProtoContract]
[XmlType("Triggered")]
public class XmlAppTriggeredAchievement
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Icon;
    [XmlAttribute]
    [ProtoMember(2)]
    public string Id;
    [ProtoMember(3)]
    [XmlAttribute]
    public int Rating;
}

[XmlType("Tournament")]
[ProtoContract]
public class XmlAppTournamentAchievement
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string Icon;
    [ProtoMember(2)]
    [XmlAttribute]
    public string Id;
    [ProtoMember(3)]
    [XmlAttribute]
    public int Ranking;
    [ProtoMember(4)]
    [XmlAttribute]
    public int Rating;
}

[ProtoContract]
[XmlType("Level")]
public class XmlAppAchievementLevel
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string Icon;
    [XmlAttribute]
    [ProtoMember(2)]
    public string Id;
    [XmlAttribute]
    [ProtoMember(3)]
    public int Index;
    [ProtoMember(4)]
    [XmlAttribute]
    public int Rating;
}

[ProtoContract]
[XmlType("Track")]
public class XmlAppAchievementTrack
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string Name;
}
