/*
 * Extends the app edition with game settings and resolves the edition's levels and tracks. The
 * comma-separated Levels string is parsed once by ReadLevels and cached by GetLevels. GetLevel,
 * GetTracks and LoadTracks then map each level's track names onto the track list of the matching
 * edition entry in the tracks config section. Track names are matched case-insensitively, and
 * names with no match are skipped silently.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using Ads;
using Startup;
using App.Configuration;

[ProtoContract]
[XmlType("GameEdition")]
[XmlDynamicType]
public class XmlGameEdition : XmlAppEdition
{
	[ProtoMember(1)]
	public XmlGameDressConfiguration DressConfiguration;
	[ProtoMember(2)]
	public bool DressCustomization;
	[ProtoMember(3)]
	[XmlAttribute]
	public int PlayerModelCount = 1;
	[ProtoMember(4)]
	public bool InAppBilling;
	[ProtoMember(5)]
	public bool NewsFeed;
	[ProtoMember(6)]
	[XmlAttribute]
	public string Levels;

	/// <summary>
	/// Stays null until the first GetLevels call. After that it is never null, though it may be
	/// empty.
	/// </summary>
	protected List<XmlGameLevel> cachedLevels;

	public bool IsParallelTrack(string trackName)
	{
		// Always reports false, whatever name is passed.
		return false;
	}

	/// <summary>
	/// Appends tracks to appTracks without clearing it first. The order follows the levels, then
	/// each level's own track list.
	/// </summary>
	protected override bool LoadTracks(string filter, ref List<XmlAppTrack> appTracks)
	{

		if (appTracks == null)
		{
			appTracks = new List<XmlAppTrack>();
		}

		var tracksConfig = AppConfigLoader.GetSection<XmlAppSectionTracks>();
		var levels = GetLevels();
		var currentEdition = SceneState.TickGuarded<AppSettings>().edition.Id;
		// Picks the first entry that is either edition-neutral (empty Edition) or matches the
		// current id. An edition-neutral entry listed earlier therefore wins over a specific one.
		XmlAppTracksEdition editionTracks = tracksConfig.EditionTracks.Where(e => string.IsNullOrEmpty(e.Edition) || (e.Edition == currentEdition)).FirstOrDefault();
		if (editionTracks == null)
		{
			Core.Logger.Error("XmlGameEdition:ReadTracks no editionTracks found with id = " + currentEdition, null);
			return false;
		}
		foreach (var level in levels)
		{
			foreach (var levelTrack in level.Tracks)
			{
				// If a level names a track twice, the track is added twice. The first name match,
				// ignoring case, is the one used.
				var xmlTrack = (XmlGameTrack)editionTracks.Tracks.Where(t => t.Name.Equals(levelTrack.Name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
				if (xmlTrack != null)
				{
					appTracks.Add(xmlTrack);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Resolves one level's track names to full track entries, using the same edition-entry rule as
	/// LoadTracks. It returns an empty list when no edition entry matches.
	/// </summary>
	public List<XmlGameTrack> GetTracks(string levelName)
	{
		List<XmlGameTrack> xmltracks = new List<XmlGameTrack>();
		var level = GetLevel(levelName);
		var tracksConfig = AppConfigLoader.GetSection<XmlAppSectionTracks>();
		var currentEdition = SceneState.TickGuarded<AppSettings>().edition.Id;
		XmlAppTracksEdition editionTracks = tracksConfig.EditionTracks.Where(e => string.IsNullOrEmpty(e.Edition) || (e.Edition == currentEdition)).FirstOrDefault();
		if (editionTracks == null)
		{

			Core.Logger.Error("XmlGameEdition:ReadTracks no editionTracks found with id = " + currentEdition, null);
			return xmltracks;
		}

		foreach (var levelTrack in level.Tracks)
		{
			var xmlTrack = (XmlGameTrack)editionTracks.Tracks.Where(t => t.Name.Equals(levelTrack.Name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
			if (xmlTrack != null)
			{
				xmltracks.Add(xmlTrack);
			}
		}
		return xmltracks;
	}

	public XmlGameLevel GetLevel(string levelName)
	{
		// Unlike ReadLevels, this lookup compares names exactly and is case-sensitive. It returns
		// null when nothing matches.
		return GetLevels().FirstOrDefault(l => l.Name.Equals(levelName));
	}

	/// <summary>
	/// Reads the levels only on the first call. If ReadLevels fails, it logs an error and caches
	/// the empty list it created, so later calls return that empty list without retrying.
	/// </summary>
	public List<XmlGameLevel> GetLevels()
	{
		if (cachedLevels != null)
		{
			return cachedLevels;
		}
		else
		{
			if (ReadLevels(Levels, ref cachedLevels))
			{
				return cachedLevels;
			}
			else
			{
				Core.Logger.Error("No levels configured in Editions.xml", null);
				return cachedLevels;
			}
		}
	}

	/// <summary>
	/// Creates the list before checking the filter, so even on failure the caller gets an empty,
	/// non-null list.
	/// </summary>
	protected bool ReadLevels(string filter, ref List<XmlGameLevel> levels)
	{
		if (levels == null)
		{
			levels = new List<XmlGameLevel>();
		}

		if (!string.IsNullOrEmpty(filter))
		{
			var xmlLevels = AppConfigLoader.GetSection<XmlGameLevels>();

			// For example, "Easy, Hard" splits into "Easy" and " Hard". Trim then turns the second
			// into "Hard", and each name is matched case-insensitively. Unknown names are dropped,
			// yet the method still returns true.
			var levelNames = filter.Split(',');
			foreach (var levelName in levelNames)
			{
				var level = xmlLevels.Levels.Where(l => l.Name.Equals(levelName.Trim(), StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
				if (level != null)
				{
					levels.Add(level);
				}
			}
			return true;
		}
		else
		{
			return false;
		}
	}

	public List<XmlAppTrack> GetTracksByType(bool isParallel)
	{
		// Ignores isParallel and returns the base edition's track list.
		return base.GetTracks();
	}
}
