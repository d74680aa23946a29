/*
 * Extends the offline profile with training ghosts, duel replays and lists of duel nicknames and
 * ignored friend ids. A training ghost is keyed by the combination of track, weather and game
 * mode. Set and Remove work on the first entry matching that key. GetTrainingGhostForRacing first
 * looks in the profile named by the user config, then falls back to the config's trainer ghosts.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;
using App.RaceResults;
using App.Gameplay;
using App.States;
using Startup;

[ProtoContract(Name = "l")]
[XmlDynamicType]
[XmlType("GameOfflineProfile")]
public class XmlGameOfflineProfile : Magic.Game.Common.Profile.XmlOfflineProfile
{
	/// <summary>
	/// The key is Track, Weather and GameMode together. Data and Time are the payload that
	/// SetTrainingGhost overwrites.
	/// </summary>
	[ProtoContract]
	public class GhostDataPair
	{
		/* 1 */ [ProtoMember(1)]
		[XmlAttribute]
		public string Data;
		/* 3 */ [ProtoMember(3)]
		[XmlAttribute]
		public string Track;
		/* 4 */ [ProtoMember(4)]
		[XmlAttribute]
		public Magic.Game.Common.User.Weather Weather;
		/* 2 */ [ProtoMember(2)]
		[XmlAttribute]
		public Magic.Game.Common.User.GameMode GameMode;
		/* 5 */ [ProtoMember(5)]
		[XmlAttribute]
		public int Time;
	}

	/* 1 */ [ProtoMember(1)]
	[XmlArray]
	public List<GhostDataPair> TrainingGhosts = new List<GhostDataPair>();
	/* 2 */ [ProtoMember(2)]
	[XmlArray]
	public List<DuelReplay> DuelReplays = new List<DuelReplay>();
	/* 3 */ [ProtoMember(3)]
	[XmlArray]
	public List<string> DuelNicks = new List<string>();
	/* 4 */ [ProtoMember(4)]
	[XmlArray]
	public List<int> IgnoredFriendDuels = new List<int>();
	/* 5 */ [ProtoMember(5)]
	[XmlArray]
	public List<string> IgnoredOpenFriends = new List<string>();

	public GhostDataPair GetTrainingGhost(string track, Magic.Game.Common.User.Weather weather, Magic.Game.Common.User.GameMode gameMode)
	{
		// Returns the first entry matching all three key parts, or null.
		return TrainingGhosts.FirstOrDefault(l => (((l.Track == track) && (l.Weather == weather)) && (l.GameMode == gameMode)));
	}

	/// <summary>
	/// Looks in the profile named by TrainingGhostNick, or in the current profile when that nick is
	/// empty. The profile nickname must match exactly. If that profile has no matching ghost, the
	/// config's TrainerGhosts are searched instead. isTrainer is then set to true even when that
	/// search returns null.
	/// </summary>
	public static GhostDataPair GetTrainingGhostForRacing(string track, Magic.Game.Common.User.Weather weather, Magic.Game.Common.User.GameMode gameMode, out bool isTrainer)
	{
		isTrainer = false;
		XmlGameUserConfig config = (XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().GetConfig();
		var nickname = config.TrainingGhostNick;
		if (string.IsNullOrEmpty(nickname))
		{
			nickname = SceneState.TickGuarded<OfflineProfileStore>().GetCurrentOfflineProfile().Nickname;
		}
		var offlineProfile = SceneState.TickGuarded<OfflineProfileStore>().GetConfig().ProfilList.FirstOrDefault(profil => profil.Nickname.Equals(nickname)) as XmlGameOfflineProfile;

		if (offlineProfile != null)
		{
			var ghost = offlineProfile.GetTrainingGhost(track, weather, gameMode);
			if (ghost != null)
			{
				return ghost;
			}
		}

		var ghostPair = config.TrainerGhosts.FirstOrDefault((GhostDataPair l) => ((l.Track == track) && (l.Weather == weather) && (l.GameMode == gameMode)));
		isTrainer = true;
		return ghostPair;
	}

	public void RemoveTrainingGhost(string track, Magic.Game.Common.User.Weather weather, Magic.Game.Common.User.GameMode gameMode)
	{
		// Only the first matching entry is removed, so any duplicate with the same key stays in
		// the list.
		var ghost = TrainingGhosts.FirstOrDefault((GhostDataPair l) => ((l.Track == track) && (l.Weather == weather) && (l.GameMode == gameMode)));
		if (ghost != null)
		{
			TrainingGhosts.Remove(ghost);
		}
	}

	/// <summary>
	/// On a key match, only Data and Time are copied into the existing entry. Otherwise the passed
	/// instance itself is added, so later changes to pair show up in the list.
	/// </summary>
	public void SetTrainingGhost(GhostDataPair pair)
	{
		var ghost = TrainingGhosts.FirstOrDefault(l => l.Track == pair.Track && l.Weather == pair.Weather && l.GameMode == pair.GameMode);
		if (ghost != null)
		{
			ghost.Data = pair.Data;
			ghost.Time = pair.Time;
		}
		else
		{
			TrainingGhosts.Add(pair);
		}
	}
}
