/*
 * Application context for the game. On activation it sets music volume, starts the configured
 * social, ad, analytics and promotion plugins, creates push, achievement, prompt and sync apps,
 * and registers a sync callback that fetches the competition calendar. On deactivation it hides
 * the banner and cancels any in-app purchase host. It also names the tracking events it logs.
 */
using Ads;
using App.Achievements;
using App.FriendDuels;
using App.Gameplay;
using App.RaceResults;
using App2;
using Core;
using H;
using Startup;

public class Game : App2.AppContext
{
	#region tracking events
	public const string TRACKINGEVENT_LOADTRACK = "loadtrack";
	public const string TRACKINGEVENT_MENU_ENTERED = "menu";
	public const string TRACKINGEVENT_RACESTARTMENU = "racestartmenu";
	public const string TRACKINGEVENT_RACESTARTREPLAY = "racestartreplay";
	public const string TRACKINGEVENT_SHOP = "shop";
	public const string TRACKINGEVENT_TRACKSELECTION = "trackselection";
	#endregion

	/// <summary>
	/// In-app purchase host; OnDeactivate cancels it when set.
	/// </summary>
	public IViewHost IabManager;

	/// <summary>
	/// The session race time.
	/// </summary>
	public float SessionRaceTime;

	/// <summary>
	/// Uses the configured server when present and falls back to a built-in address otherwise.
	/// </summary>
	public override string ProfileExchangeServer
	{
		get { return ClientUpdate.ff.A().ProfileExchangeServer ?? "http://203.0.113.8:8000/sc14m/server"; }
	}

	public override void OnDeactivate()
	{
		SceneState.Get<AdMobPluginManager>().HideBanner();
		base.OnDeactivate();

		if( IabManager != null )
		{
			IabManager.Cancel();
		}
	}

	public override void OnActivate()
	{
		base.OnActivate();

		SceneState.Get<SoundGroupManager>().SetMaxVolume(SoundGroupManager.SoundGroup.MUSIC, .5f);

		var config = (XmlGameSettings) SceneState.Get<AppSettings>().Settings;

		SceneState.Get<FbPluginManager>().Call("init", new string[] { config.FbAppId });

		// Audio plugin setup runs only on Android, and test runs turn off its
		// play-while-other-audio option first.
		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
		{
			if (Logger.IsTestRun)
			{
				SceneState.Get<AudioPluginManager>().playWhenIpodPlaying = false;
			}
			SceneState.Get<AudioPluginManager>().Init(1000);
		}

		// Each plugin is started only when its config ids are non-empty.
		if (!string.IsNullOrEmpty(config.AdMobId))
		{
			SceneState.Get<AdMobPluginManager>().Init(config.AdMobId, Logger.IsEnabled(DebugFlags.AdTesting));
		}

		if (!string.IsNullOrEmpty(config.FlurryId))
		{
			GetApp<FlurryPluginManager>();
			SceneState.Get<FlurryPluginManager>().StartSession(config.FlurryId);
		}

		if(!string.IsNullOrEmpty(config.HasOffersKey) && !string.IsNullOrEmpty(config.HasOffersAdvertiserId))
		{
			RewardTracker promoManager = SceneState.Get<RewardTracker>();
			promoManager.Init(config.HasOffersAdvertiserId, config.HasOffersKey);
		}

		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
		{
			GetApp<PushMessageIosManager>();
		} 
		else
		{
			GetApp<PushMessageAndroidManager>();
		}

		GetApp<AchievementChecker>();
		GetApp<PromptController>();
		GetApp<AchievementManager>();
		GetApp<SyncManager>();

		// Registers OnSync with the sync manager created just above.
		SceneState.Get<SyncManager>().OnChildRemoved(OnSync);
	}

	/// <summary>
	/// Tracks that the player went back to the menu.
	/// </summary>
	public void aH()
	{
		SceneState.LogStateMessage(TRACKINGEVENT_MENU_ENTERED);
	}

	/// <summary>
	/// Tracks that a track is being loaded.
	/// </summary>
	public void H()
	{
		SceneState.LogStateMessage(TRACKINGEVENT_LOADTRACK);
	}

	private void OnSync(SyncManager syncManager)
	{
		// While the calendar fetch timer is above zero, nothing is done; otherwise the sync
		// manager switches to the calendar handler.
		if (SceneState.Get<TrackActivationState>().SecondsSinceCalendarFetch > 0d)
		{
			return;
		}

		syncManager.ChangeToState(SceneState.Get<CompetitionCalendarHandler>());
	}
}
