/*
 * Extends the user config with game preferences, ghost settings, tracked counters for the rate and
 * login prompts, and trainer ghosts. TrainingGhostNick and TrainerGhosts are read by
 * XmlGameOfflineProfile.GetTrainingGhostForRacing. GetTrackingParameters turns inherited race
 * settings into string pairs.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;
using Magic.Game.Common.User;

[ProtoContract(Name = "m")]
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
	/// <summary>
	/// Holds counters and a tick timestamp for the rating prompt. It is created enabled by default.
	/// </summary>
	[ProtoContract]
	public class PromptRate
	{
		/* 3 */ [ProtoMember(3)]
		public bool Enabled = true;
		/* 1 */ [ProtoMember(1)]
		public int AppStarts;
		/* 2 */ [ProtoMember(2)]
		public int BestTimes;
		/* 4 */ [ProtoMember(4)]
		public int Later;
		/* 5 */ [ProtoMember(5)]
		public long TimestampTicks;
		/* 6 */ [ProtoMember(6)]
		public int Stars;
	}

	/// <summary>
	/// Holds counters for the login prompt, mirroring the AppStarts and Later fields of PromptRate.
	/// </summary>
	[ProtoContract]
	public class PromptLogin
	{
		/* 1 */ [ProtoMember(1)]
		public int AppStarts;
		/* 2 */ [ProtoMember(2)]
		public int Later;
	}

	/* 1 */ [ProtoMember(1)]
	public bool AcceptedLicense;
	/* 2 */ [ProtoMember(2)]
	public string Edition;
	/* 3 */ [ProtoMember(3)]
	public bool FirstPerson;
	/* 4 */ [ProtoMember(4)]
	public string GhostMode;
	/* 5 */ [ProtoMember(5)]
	public string GhostParam;
	/* 6 */ [ProtoMember(6)]
	public string LastActivatedTrack;
	/* 7 */ [ProtoMember(7)]
	public string LastLoadingHint;
	/* 8 */ [ProtoMember(8)]
	public bool LocationChosen;
	/* 9 */ [ProtoMember(9)]
	public int MainMenuVisits;
	/* 10 */ [ProtoMember(10)]
	public bool MultiGhost;
	/* 11 */ [ProtoMember(11)]
	public List<XmlReplayGhost> MultiGhosts = new List<XmlReplayGhost>();
	/* 12 */ [ProtoMember(12)]
	public bool MultiModeManual;
	/* 13 */ [ProtoMember(13)]
	public PromptRate RateDialog = new PromptRate();
	/* 14 */ [ProtoMember(14)]
	public List<string> SeenLoadingHints = new List<string>();
	/* 15 */ [ProtoMember(15)]
	public bool ShowControlHint;
	/* 16 */ [ProtoMember(16)]
	public bool ShowGhost;
	/* 17 */ [ProtoMember(17)]
	public string TrainingGhostNick;
	/* 18 */ [ProtoMember(18)]
	public bool Vibration;
	/* 19 */ [ProtoMember(19)]
	public float TotalRaceTime;
	/* 20 */ [ProtoMember(20)]
	public bool TrackTypeIsParallel;
	/* 21 */ [ProtoMember(21)]
	public List<XmlGameOfflineProfile.GhostDataPair> TrainerGhosts = new List<XmlGameOfflineProfile.GhostDataPair>();
	/* 22 */ [ProtoMember(22)]
	public string FriendDuelNick;
	/* 23 */ [ProtoMember(23)]
	public string LevelName;
	/* 24 */ [ProtoMember(24)]
	public PromptLogin LoginPrompt = new PromptLogin();

	/// <summary>
	/// Builds a new dictionary on each call from the inherited track, weather, mode, race type and
	/// tournament values.
	/// </summary>
	public Dictionary<string, string> GetTrackingParameters()
	{
		// Weather and race type are cast to their enums so their names are used. The tournament id
		// is concatenated to an empty string, so a number becomes its text.
		return new Dictionary<string, string>
		{
			{
				"track",
				this.TrackName
			},
			{
				"weather",
				((Magic.Game.Common.User.Weather)this.Weather).ToString()
			},
			{
				"mode",
				this.GameMode.ToString()
			},
			{
				"racetype",
				((Magic.Game.Common.User.RaceType)this.RaceType).ToString()
			},
			{
				"tournament",
				string.Empty + this.TournamentId
			}
		};
	}
}
