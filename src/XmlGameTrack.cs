/*
 * Extends the app track with game data and star goals. The static helpers look up tracks through
 * the current edition. They count stars per track or per level, and they turn a star's stored
 * Value into a goal kind.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;
using Ads;
using Startup;

[ProtoContract]
[XmlType("GameTrack")]
[XmlDynamicType]
public class XmlGameTrack : XmlAppTrack
{
    /// <summary>
    /// The numbers match the star Value read by GetStarTarget. Any positive Value is mapped to
    /// REACH_TIME.
    /// </summary>
    public enum StarTarget
    {
        COLLECT_STAR = -1,
        REACH_FINISH = 0,
        REACH_TIME = 1
    }

    /// <summary>
    /// Returns 0 when the current edition has no track with this name.
    /// </summary>
    public static int GetMaxStarsForTrack(string trackName)
	{
		var edition = ((XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition);
		var track = (XmlGameTrack)edition.GetTrack(trackName);
		if (track != null) {
			return track.Stars.Count;
		}
		else {
			return 0;
		}
	}

	/// <summary>
	/// Sums the star counts over all tracks that GetTracks resolves for the level.
	/// </summary>
	public static int GetMaxStarsForLevel(string levelName)
	{
		var edition = ((XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition);
		var level = edition.GetLevel(levelName);
		var tracks = edition.GetTracks(level.Name);
		int value = 0;
		foreach(var track in tracks){
			value += track.Stars.Count;
		}
		return value;
	}

	/// <summary>
	/// Traces a star's Value to a goal. A Value of 45 gives REACH_TIME with value 45, and -1 gives
	/// COLLECT_STAR. A missing track or star leaves value at 0, which gives REACH_FINISH.
	/// </summary>
	public static XmlGameTrack.StarTarget GetStarTarget(string trackName, int order, out int value )
	{
		value = 0;
		var edition = ((XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition);
		var track = (XmlGameTrack)edition.GetTrack(trackName);
		if (track != null) {
			var star = track.Stars.Find(delegate (XmlStar s) {
				return s.Order == order;
			});
			if (star != null) {
				value = star.Value;
			}
		}
		if (value > 0) {
			return StarTarget.REACH_TIME;
		}
		else {
			return (StarTarget)value;
		}
	}

	/* 1 */ [ProtoMember(1)]
	[XmlAttribute]
	public Magic.Game.Common.User.GameMode GameMode;
	/* 2 */ [ProtoMember(2)]
	[XmlAttribute]
	public int Idx;
	/* 3 */ [ProtoMember(3)]
	[XmlAttribute]
	public string UnityTrack;
	/* 4 */ [ProtoMember(4)]
	[XmlAttribute]
	public int DevTid;
	/* 5 */ [ProtoMember(5)]
	[XmlAttribute]
	public int LiveTid;
	/* 6 */ [ProtoMember(6)]
	public List<XmlStar> Stars = new List<XmlStar>();
	/* 7 */ [ProtoMember(7)]
	[XmlAttribute]
	public bool OnlineOnly;

}
