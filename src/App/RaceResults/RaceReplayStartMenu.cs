/*
 * Sets up a race from SelectedTrack and then switches to the racing state. Callers set
 * SelectedTrack, and optionally RaceSetup and ReplayMode, before activation. OnDeactivate clears
 * all three, so they must be given again each time. In replay mode the ghost entries are cleared
 * and marked for reload; otherwise the track's telemetry is rewound to position 0.
 */
using UnityEngine;

using Startup;
using App2;
using App.Configuration;
using App.Achievements;
using Client;
using App.States;
using App.Gameplay;
using Ads;
using Core;
using App.Hud;

namespace App.RaceResults
{
	public class RaceReplayStartMenu : SceneState 
	{
		public bool ReplayMode;
		
		public QualifyingEntry.RaceSetupInfo RaceSetup;
		
		public RaceRecord SelectedTrack;
		
		#region ControlNode Overrides
		
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			
			this.SelectedTrack = null;
			
			this.RaceSetup = null;
			
			this.ReplayMode = false;
		}

        #endregion

		
		public override void OnActivate()
		{
			#region Super
			
			base.OnActivate();
			
			#endregion
			
			#region Images Prepare
			
			RaceManager raceManager = TickGuarded<RaceManager>();
			
			
			#endregion
			
			#region Kart Prepare
			
			if (this.ReplayMode == true)
			{
				raceManager.ghostManager.ReplaceEntries(null);
				
				raceManager.ghostManager.NeedsReload = true;
				
			}
			else
			{
				this.SelectedTrack.Telemetry.SetPosition(0);
			}
			
			#endregion
			
			#region Info Prepare
			
			// With no setup supplied, one is built from the selected track's name, code and
			// checkpoint total. SelectedTrack must be non-null here.
			if (this.RaceSetup == null)
			{
				this.RaceSetup = new QualifyingEntry.RaceSetupInfo();
				
				this.RaceSetup.TrackName = this.SelectedTrack.Track.TrackName;
				
				this.RaceSetup.CheckpointTotal = this.SelectedTrack.GetCheckpointTotal();
				
				this.RaceSetup.LevelName = this.SelectedTrack.Track.TrackCode;
			}
			
			#endregion
			
			#region Race Prepare
			
			raceManager.SetBikerSetup(this.SelectedTrack, this.RaceSetup);
			
			raceManager.OnLoadedChanged(true);
			
			#endregion
			
			#region Activate
			
			RaceRacingState racingState = TickGuarded<RaceRacingState>();
			
			// The racing state receives the replay flag before EnsureRoot is called for it.
			racingState.ReplayPlaying = this.ReplayMode;
			
			this.EnsureRoot<RaceRacingState>();
			
			#endregion
		}
		
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			
			LogStateMessage("racestartreplay", null);
		}
	}
}
