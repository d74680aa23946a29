/*
 * Plays back the offline profile's stored replay for the current duel. OnActivate sets the time
 * scale to 1 and runs LoadReplay now, or queues it until loading ends. LoadReplay picks the replay
 * whose DuelId equals the session's aLY, applies its ghost as the biker setup, removes it from the
 * profile and opens RaceRacingState.
 */
namespace App.Achievements
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class ReplayDuelScreen : Startup.SceneState
	{
		public bool IsReplaying;
		
		private App.Hud.RaceManager raceManager;
		
		public ReplayDuelScreen() : 
				base()
		{
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			this.raceManager = Startup.SceneState.TickGuarded<App.Hud.RaceManager>();
			((App.Gameplay.RaceState)this.raceManager).SetTimeScale(1F);
			App.States.LoadingScreen q = Startup.SceneState.TickGuarded<App.States.LoadingScreen>();
			if (((Core.ControlNode)q).IsActive())
			{
				this.raceManager.QueuePostLoadingAction("InitScene", new Callbacks.Callback(this.LoadReplay));
			}
			else
			{
				this.LoadReplay();
			}
		}
		
		protected virtual bool LoadReplay()
		{
			ReplayDuelScreen.ReplayMatchFilter f = new ReplayDuelScreen.ReplayMatchFilter();
			App.Hud.RaceManager q = Startup.SceneState.TickGuarded<App.Hud.RaceManager>();
			f.raceState = q;
			// Returns false and loads nothing until the world exists and is ready.
			if (q.GetWorld() == null || !q.GetWorld().IsReady)
			{
				return false;
			}
			XmlGameOfflineProfile r = Startup.SceneState.TickGuarded<App.States.OfflineProfileStore>().GetCurrentOfflineProfile() as XmlGameOfflineProfile;
			// Find returns null when no replay has a matching DuelId; nothing is loaded then.
			App.RaceResults.DuelReplay s = r.DuelReplays.Find(new Predicate<App.RaceResults.DuelReplay>(f.MatchesReplay));
			if (s == null)
			{
				return false;
			}
			RaceRecord t;
			// The ghost's stored data is loaded into a RaceRecord and applied, with the ghost's
			// other value, as the biker setup.
			RaceRecord.TryLoad(s.Ghost.alJ.alk, out t);
			q.SetBikerSetup(t, s.Ghost.alJ.alm);
			q.OnLoadedChanged(true);
			// The replay is taken out of the profile before ae() is called on the store. A later
			// activation for the same duel then finds nothing unless another entry with that id
			// remains.
			r.DuelReplays.Remove(s);
			Startup.SceneState.TickGuarded<App.States.OfflineProfileStore>().ae();
			Startup.SceneState.TickGuarded<App.Hud.RaceHud>().Reset();
			App.RaceResults.RaceRacingState u = Startup.SceneState.TickGuarded<App.RaceResults.RaceRacingState>();
			// ReplayPlaying is cleared before RaceRacingState becomes the root.
			u.ReplayPlaying = false;
			this.EnsureRoot<App.RaceResults.RaceRacingState>();
			return true;
		}
		
		private sealed class ReplayMatchFilter
		{
			public App.Hud.RaceManager raceState;
			
			public ReplayMatchFilter()
			{
			}
			
			public bool MatchesReplay(App.RaceResults.DuelReplay q)
			{
				return q.DuelId.Equals(this.raceState.raceSession.aLY);
			}
		}
	}
}
