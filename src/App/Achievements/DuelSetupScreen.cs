/*
 * Sends the result of a finished friend duel and then routes to the next screen. On activation it
 * either goes straight to DuelResultScreen or, for DUEL_FRIEND races, builds a DuelRequest from
 * the race manager's start state and the world's recorded race and queues it on
 * StateNetworkTransfer. When that transfer child is removed, OnChildRemoved chooses between
 * DuelResultScreen and ReturnToMenu.
 */
namespace App.Achievements
{
	public class DuelSetupScreen : Startup.SceneState
	{
		public DuelSetupScreen() : 
				base()
		{
		}
		
		public override void OnChildRemoved(Core.ControlNode q)
		{
			base.OnChildRemoved(q);
			App.Gameplay.StateNetworkTransfer r = q as App.Gameplay.StateNetworkTransfer;
			// DuelResultScreen is opened only when the transfer is not marked aborted and still
			// holds a DuelRequest; every other case returns to the menu.
			if (r != null && r.GetIsAborted() == false)
			{
				H.DuelRequest s = r.GetChildrenOfType<H.DuelRequest>();
				if (s != null)
				{
					this.EnsureRoot<DuelResultScreen>();
				}
				else
				{
					this.ReturnToMenu(false);
				}
			}
			else
			{
				this.ReturnToMenu(false);
			}
		}
		
		private void ReturnToMenu(bool q)
		{
			// The race type reported by the race manager and the flag passed in are stored on the
			// mode arguments before the menu switches to them, so the menu starts from the same
			// kind of race.
			Startup.SceneState.TickGuarded<App.FriendDuels.ModeGameArgs>().Ef = Startup.SceneState.TickGuarded<App.Hud.RaceManager>().GetNextSibling();
			Startup.SceneState.TickGuarded<App.FriendDuels.ModeGameArgs>().EF = q;
			Startup.SceneState.TickGuarded<ModeGameMenu>().ChangeToState(Startup.SceneState.TickGuarded<App.FriendDuels.ModeGameArgs>());
			// Resources are released only while the loading screen is inactive.
			if (!((Core.ControlNode)Startup.SceneState.TickGuarded<App.States.LoadingScreen>()).IsActive())
			{
				Startup.SceneState.TickGuarded<App.Gameplay.CleanupScreen>().ReleaseResources();
			}
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			Startup.SceneState.TickGuarded<App.Hud.RaceManager>().raceSession.alA = true;
			Startup.SceneState.TickGuarded<App.Hud.RaceManager>().OnPauseChanged(true);
			if (Startup.SceneState.TickGuarded<App.Hud.RaceManager>().GetNextSibling() == Magic.Game.Common.User.RaceType.DUEL_FRIEND)
			{
				// The start state is the default credit sent in the request. A non-zero Credit on
				// the recorded race replaces it: start state 3 and Credit 0 keep 3, while Credit 5
				// sends 5.
				int q = Startup.SceneState.TickGuarded<App.Hud.RaceManager>().GetStartState();
				int r = 0;
				string s = string.Empty;
				// Without a recorded race object, the request carries zero checkpoints and an
				// empty serialized string.
				if (Startup.SceneState.TickGuarded<App.Hud.RaceManager>().GetWorld().ni != null)
				{
					RaceRecord t = Startup.SceneState.TickGuarded<App.Hud.RaceManager>().GetWorld().ni.B();
					r = t.GetCheckpointTotal();
					s = t.CreateSerializedString();
					if (t.Credit != 0)
					{
						q = t.Credit;
					}
				}
				H.DuelStatus u = Startup.SceneState.TickGuarded<App.Hud.RaceManager>().raceSession;
				// With 12 checkpoints this is "(time_ms,12)".
				string v = "(time_ms," + r + ")";
				H.DuelRequest y = new H.DuelRequest(this, u.aLY, q, s, v, true);
				Startup.SceneState.TickGuarded<App.Gameplay.StateNetworkTransfer>().AddCommand(y);
				// The transfer is handed to PreUpdate only after AddCommand, so the DuelRequest
				// that OnChildRemoved looks for later is already in it.
				this.PreUpdate<App.Gameplay.StateNetworkTransfer>();
			}
			else
			{
				this.EnsureRoot<DuelResultScreen>();
			}
		}
	}
}
