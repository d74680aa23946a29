/*
 * Decides when to show the rate dialog and the login prompt from counters kept in the user config.
 * OnActivate builds both trackers, whose constructors count this app start, and then saves the
 * config. Stars earned in race results add to the rate dialog's count while that dialog is
 * enabled. Each postponement resets the counters and raises the thresholds along the sequence from
 * ComputeSequenceTerm. Disabling the rate dialog stops all of its counting.
 */
namespace App.Achievements {
	
	public class PromptController : Startup.SceneState {
		
		public PromptController.RateDialogTracker RateDialog;
		
		public PromptController.LoginPromptTracker LoginPrompt;
		
		private XmlGameUserConfig userConfig;
		
		public PromptController() {
		}
		
		public override void OnActivate() {
			// The trackers are built before SaveConfig so that their AppStarts increments and
			// first timestamp get saved.
			this.userConfig = (XmlGameUserConfig)Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
			this.RateDialog = new PromptController.RateDialogTracker();
			this.LoginPrompt = new PromptController.LoginPromptTracker();
			Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();
		}
		
		public override void OnEvent(object q, ref bool r) {
			base.OnEvent(q, ref r);
			if (q is App.RaceResults.RaceResultTab.StarsEarnedEvent) {
				App.RaceResults.RaceResultTab.StarsEarnedEvent s = q as App.RaceResults.RaceResultTab.StarsEarnedEvent;
				if (this.userConfig.RateDialog.Enabled) {
					this.userConfig.RateDialog.Stars += s.NewStars;
					Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();
				}
			}
		}
		
		/// <summary>
		/// A Fibonacci-style sequence seeded with q: r below 2 gives q, then r = 2 to 5 give 2q,
		/// 3q, 5q and 8q. With q = 7, r = 1 gives 7 and r = 4 gives 35.
		/// </summary>
		public static int ComputeSequenceTerm(int q, int r) {
			return r < 2 ? q : PromptController.ComputeSequenceTerm(q, r - 2) + PromptController.ComputeSequenceTerm(q, r - 1);
		}
		
		public class RateDialogTracker {
			
			private const int DaysBase = 10;
			
			private const int StarsBase = 5;
			
			private const int AppStartsBase = 7;
			
			private XmlGameUserConfig config;
			
			/// <summary>
			/// The thresholds stay zero while the dialog is disabled, and ShouldShowRateDialog
			/// returns false before reading them.
			/// </summary>
			private int daysThreshold;
			
			private int starsThreshold;
			
			private int appStartsThreshold;
			
			public RateDialogTracker() {
				this.config = (XmlGameUserConfig)Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
				if (this.config.RateDialog.Enabled) {
					// Later + 1 keeps the first thresholds at the bases, so Later 0 needs 7 app
					// starts, 10 days or 5 stars. Later 1 needs 14 starts and Later 2 needs 21.
					this.appStartsThreshold = PromptController.ComputeSequenceTerm(7, this.config.RateDialog.Later + 1);
					this.daysThreshold = PromptController.ComputeSequenceTerm(PromptController.RateDialogTracker.DaysBase, this.config.RateDialog.Later + 1);
					this.starsThreshold = PromptController.ComputeSequenceTerm(5, this.config.RateDialog.Later + 1);
					this.config.RateDialog.AppStarts++;
					// Zero marks an unset timestamp. PostponeRating clears it, so the day count
					// restarts at the next app start after a postponement.
					if (this.config.RateDialog.TimestampTicks == 0L) {
						global::System.DateTime q = global::System.DateTime.Now.ToUniversalTime();
						this.config.RateDialog.TimestampTicks = q.Ticks;
					}
				}
			}
			
			public void DisableRateDialog() {
				this.config.RateDialog.Enabled = false;
				Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();
			}
			
			public void PostponeRating() {
				this.config.RateDialog.Later++;
				this.config.RateDialog.AppStarts = 0;
				this.config.RateDialog.BestTimes = 0;
				this.config.RateDialog.TimestampTicks = 0L;
				this.config.RateDialog.Stars = 0;
				Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();
			}
			
			public bool ShouldShowRateDialog() {
				if (!this.config.RateDialog.Enabled) {
					return false;
				}
				global::System.DateTime q = global::System.DateTime.Now.ToUniversalTime();
				// Ticks are 100 ns each, so dividing by 10000 gives milliseconds for the TimeSpan.
				long r = (q.Ticks - this.config.RateDialog.TimestampTicks) / 10000L;
				global::System.TimeSpan s = global::System.TimeSpan.FromMilliseconds((double)r);
				bool t = this.config.RateDialog.AppStarts >= this.appStartsThreshold;
				// Days and stars only count before the first postponement. After that, only app
				// starts can trigger the dialog.
				t = t || (this.config.RateDialog.Later == 0 && !(s.Days < this.daysThreshold));
				t = t || (this.config.RateDialog.Later == 0 && !(this.config.RateDialog.Stars < this.starsThreshold));
				return t;
			}
		}
		
		public class LoginPromptTracker {
			
			private const int PromptStartsBase = 3;
			
			private XmlGameUserConfig config;
			
			private int appStartsThreshold;
			
			public LoginPromptTracker() {
				this.config = (XmlGameUserConfig)Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().GetConfig();
				// The threshold runs 3, 6, 9 and 15 app starts for Later 0 to 3. The increment is
				// saved by PromptController.OnActivate, not here.
				this.appStartsThreshold = PromptController.ComputeSequenceTerm(3, this.config.LoginPrompt.Later + 1);
				this.config.LoginPrompt.AppStarts++;
			}
			
			public void Postpone() {
				this.config.LoginPrompt.Later++;
				this.config.LoginPrompt.AppStarts = 0;
				Startup.SceneState.TickGuarded<App.Gameplay.UserConfigStore>().SaveConfig();
			}
			
			public bool ShouldShowPrompt() {
				// Only the default profile is ever prompted. A signed-in profile gets false
				// whatever the counter says.
				if (!Startup.SceneState.TickGuarded<App.States.ProfileStore>().GetCurrentProfile().IsDefaultProfile) {
					return false;
				}
				bool q = this.config.LoginPrompt.AppStarts >= this.appStartsThreshold;
				return q;
			}
		}
	}
}
