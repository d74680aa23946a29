/*
 * Defines the editions and tracks config sections, each read by both XmlSerializer and
 * protobuf-net. An edition lists its track names in one comma-separated string. The first
 * GetTracks call resolves those names against the tracks section: it picks the entry for the
 * current edition and the track variant for the current game id, flags each track as premium or
 * bonus from the game settings, and caches the list. Editions also carry location flags, ad
 * overrides, Facebook switches and a track-activation container that the user config uses as its
 * fallback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Ads;
using App.Configuration;
using Core;
using Magic.Game.Common.User;
using Startup;
using ProtoBuf;

[ProtoContract(Name = "4")]
[XmlType("AppSectionEditions")]
public class XmlAppSectionEditions : XmlSection
{
    /// <summary>
    /// IsRequired makes protobuf-net write the array even when it holds its default; the empty
    /// default means GetEdition returns null rather than throwing when nothing was loaded.
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    [XmlArray]
    public XmlAppEdition[] Editions = new XmlAppEdition[0];

    public XmlAppEdition GetEdition(string editionId)
    {
        // Case-sensitive match on Id; the first matching edition wins.
        return Editions.Where(l => l.Id.Equals(editionId)).FirstOrDefault();
    }
}

[ProtoContract]
[XmlType("Location")]
public class XmlAppLocation
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string Flag;
    [XmlAttribute]
    [ProtoMember(2)]
    public int Id;
}

[ProtoContract]
[XmlType("AdOverride")]
public class XmlAppAdOverride
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string CountryFromIp;
    [XmlAttribute]
    [ProtoMember(2)]
    public int LocationId = -1;
    [ProtoMember(3)]
    [XmlAttribute]
    public string PathOriginal;
    [XmlAttribute]
    [ProtoMember(4)]
    public string PathOverride;
}

[XmlType("Edition")]
[ProtoContract]
public class XmlAppEdition
{
    [ProtoMember(10)]
    [XmlArray]
    public XmlAppAdOverride[] AdOverrides;
    [XmlAttribute]
    [ProtoMember(1)]
    public int Country;
    [XmlAttribute]
    [ProtoMember(2)]
    public string Culture;
    [XmlAttribute]
    [ProtoMember(3)]
    public string Flag = string.Empty;
    [XmlAttribute]
    [ProtoMember(9)]
    public bool Facebook;
    [XmlAttribute]
    [ProtoMember(4)]
    public string Id;
    [XmlArray]
    [ProtoMember(5)]
    [XmlArrayItem("Language")]
    public string[] Languages;
    [ProtoMember(6)]
    public XmlAppLocation[] Locations = new XmlAppLocation[0];
    [ProtoMember(7)]
    public XmlTrackActivatorContainer TrackActivation;

    [XmlAttribute]
    [ProtoMember(8)]
    public string Tracks;

    [ProtoMember(11)]
    [XmlAttribute]
    public bool FacebookGame;

    protected List<XmlAppTrack> LoadedTracks;

    /// <summary>
    /// Returns the flag of the first location with this id, or an empty string when none matches.
    /// </summary>
    public string GetLocationFlag(int id)
    {
        foreach (var location in Locations.Where(l => id == l.Id))
        {
            return location.Flag;
        }

        return string.Empty;
    }

    public virtual XmlAppTrack GetTrack(string trackName)
    {
        return GetTracks().FirstOrDefault(l => l.Name.Equals(trackName));
    }

    /// <summary>
    /// The first call always leaves LoadedTracks non-null, so a missing Tracks string logs the
    /// error once and later calls return the cached empty list; a partly failed load is cached the
    /// same way.
    /// </summary>
    public virtual List<XmlAppTrack> GetTracks()
    {
        if (LoadedTracks != null)
        {
            return LoadedTracks;
        }

        if (!LoadTracks(Tracks, ref LoadedTracks))
        {
            Logger.LogError("No tracks configured in Editions.xml");
        }

        return LoadedTracks;
    }

    /// <summary>
    /// On the Default platform Facebook also needs Logger.CanUseFacebook; on other platforms only
    /// the Facebook field counts.
    /// </summary>
    public bool IsFacebookEnabled()
    {
        if (Logger.GetAppPlatform() == AppPlatform.Default)
        {
            return Facebook && Logger.CanUseFacebook();
        }

        return Facebook;
    }

    /// <summary>
    /// Returns true for a non-empty name string when an edition entry is found for each name, even
    /// if no track matched; an empty string returns false with an empty list.
    /// </summary>
    protected virtual bool LoadTracks(string l, ref List<XmlAppTrack> m)
    {
        if (m == null)
        {
            m = new List<XmlAppTrack>();
        }

        if (!string.IsNullOrEmpty(l))
        {
            var appSectionTracks = AppConfigLoader.GetSection<XmlAppSectionTracks>();
            var localBundleMap = SceneState.TickGuarded<AppConfig>().GameId;
            // Entries of PremiumTracks and BonusTracks are compared exactly as split, without
            // trimming, while each edition track name is trimmed.
            var premiumTracks =
            ((XmlGameSettings) SceneState.TickGuarded<AppSettings>().Settings).PremiumTracks.Split(new[] {','});
            var bonusTracks =
                ((XmlGameSettings) SceneState.TickGuarded<AppSettings>().Settings).BonusTracks.Split(new[] {','});
            var trackNames = l.Split(new[] {','});
            foreach (var trackName in trackNames)
            {
                string actEdition = SceneState.TickGuarded<AppSettings>().edition.Id;
                // Takes the first entry in array order whose Edition is empty or equals the
                // current edition id, so a generic entry placed earlier wins over a specific one.
                var actTracksEdition = appSectionTracks.EditionTracks
                    .Where(aT => string.IsNullOrEmpty(aT.Edition) || aT.Edition == actEdition)
                    .FirstOrDefault();
                if (actTracksEdition == null)
                {
                    // Returning here keeps the tracks already added to m.
                    Logger.LogError("XmlAppSectionEditions:ReadTracks no editionTracks found with id = " + actEdition);
                    return false;
                }

                var tracksForThisEdition = actTracksEdition.Tracks
                    .Where(t => t.Name == trackName.Trim() && (string.IsNullOrEmpty(t.GameId) || t.GameId == localBundleMap))
                    .ToList();

                // Skips generic variants (empty GameId) while more remain, which prefers a variant
                // for this game. Example: [generic, game] picks index 1; [generic] picks index 0;
                // an empty list leaves i at 0 and adds nothing.
                var i = 0;
                while (i < tracksForThisEdition.Count - 1 &&
                       string.IsNullOrEmpty(tracksForThisEdition[i].GameId))
                {
                    i++;
                }

                if (i < tracksForThisEdition.Count)
                {
                    var actTrack = tracksForThisEdition[i];
                    // The flags are set on the track object held by the tracks section, so every
                    // holder of that object sees them.
                    actTrack.IsPremium = premiumTracks.Contains(trackName.Trim());
                    actTrack.IsBonus = bonusTracks.Contains(trackName.Trim());
                    m.Add(actTrack);
                }
            }
            return true;
        }
        return false;
    }

}

[XmlType("AppSectionTracks")]
[ProtoContract(Name = "2")]
public class XmlAppSectionTracks : XmlSection
{
    [ProtoMember(1)]
    [XmlArray]
    public XmlAppTracksEdition[] EditionTracks;
}

[ProtoContract]
[XmlType("EditionTrack")]
public class XmlAppTracksEdition
{
    /// <summary>
    /// An empty Edition makes this entry match any edition in LoadTracks.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute]
    public string Edition;
    [ProtoMember(2)]
    [XmlArray]
    public XmlAppTrack[] Tracks;
}

[XmlType("Airfriction")]
[ProtoContract]
public class XmlAppTrackAirfriction
{
    /// <summary>
    /// Friction is read from the element text and Position from an attribute.
    /// </summary>
    [XmlText]
    [ProtoMember(1)]
    public float Friction;
    [XmlAttribute]
    [ProtoMember(2)]
    public int Position;
}

[XmlType("Track")]
[ProtoContract]
public class XmlAppTrack
{
    [ProtoMember(1)]
    [XmlArray]
    public XmlAppTrackAirfriction[] Airfrictions;

    [ProtoMember(2)]
    [XmlArray]
    [XmlArrayItem("Checkpoint")]
    public int[] Checkpoints;

    [ProtoMember(9)]
    [XmlAttribute]
    public string Country;

    /// <summary>
    /// An empty GameId makes the track usable by any game; LoadTracks prefers a variant whose
    /// GameId matches.
    /// </summary>
    [ProtoMember(3)]
    [XmlAttribute]
    public string GameId;

    [ProtoMember(4)]
    [XmlAttribute]
    public int Id;
    /// <summary>
    /// Neither serializer writes these flags; LoadTracks sets them from the game settings.
    /// </summary>
    [XmlIgnore]
    public bool IsBonus;
    [XmlIgnore]
    public bool IsPremium;
    [XmlAttribute]
    [ProtoMember(7)]
    public string Name;

    [XmlAttribute]
    [ProtoMember(8)]
    public float SplineStartPos;

    [ProtoMember(10)]
    [XmlAttribute]
    public float StartSpeed;

    [XmlAttribute]
    [ProtoMember(11)]
    public bool QuadraticRadar;
}
