/*
 * Shows a duel's result and offers the next step. OnActivate pauses the race, switches the menu
 * bar to this state and builds the screen. BuildScreen picks a layout variant from the race type
 * and the invitation count, wires the buttons, and fills in the names, a winner background and the
 * win counts. The home and duel buttons all go through LaunchRace, which stores the race type and
 * a start-next flag in ModeGameArgs before switching state; the replay button and the needsRefresh
 * path go through StartReplay. OnDeactivate clears needsRefresh and requests a menu bar state
 * change.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;
using System.Collections.Generic;
using Core;
using Startup;
using App2;
using App.Configuration;
using App.FriendDuels;
using App.Gameplay;
using App.Hud;
using App.RaceResults;
using App.States;
using Client;
using H;

namespace App.Achievements
{
	public class DuelResultScreen : OnlineProfileSyncer
	{
		public Button ButtonHome;

		/// <summary>
		/// BuildScreen checks the fields marked with Platform for null before using them.
		/// </summary>
		[Platform(new MagicPlatform[] { })]
		public Button ButtonNextDuel;

		[Platform(new MagicPlatform[] { })]
		public Button ButtonNewFriendDuel;

		[Platform(new MagicPlatform[] { })]
		public Button ButtonNextFriendDuel;

		public Button ButtonReplay;

		public Image ImageBackground;

		public Image ImageDuel;

		[Platform(new MagicPlatform[] { })]
		public Label LabelInvitations;

		public Label LabelP1;

		public Label LabelP2;

		public Label LabelWinsP1;

		public Label LabelWinsP2;

		public bool needsRefresh;

		public Canvas CanvasDuel;

		public override void OnDeactivate()
		{
			this.needsRefresh = false;
			SceneState.Get<MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.KeepActive = true;
			SceneState.Get<RaceManager>().OnPauseChanged(true);
			SceneState.Get<MenuBarManager>().ChangeToState(this);
			this.BuildScreen();
		}

		/// <summary>
		/// Marks every child removal as handled.
		/// </summary>
		public override void OnChildRemoved(ref bool handled)
		{
			handled = true;
		}

		protected void LaunchRace(bool startNext)
		{
			// Ef gets the current race type; home passes false and every duel button passes true.
			SceneState.Get<ModeGameArgs>().Ef = SceneState.Get<RaceManager>().GetNextSibling();
			SceneState.Get<ModeGameArgs>().EF = startNext;
			SceneState.Get<ModeGameMenu>().ChangeToState(SceneState.Get<ModeGameArgs>());
			// Resources are released only when the loading screen isn't already active.
			if (!SceneState.Get<App.States.LoadingScreen>().IsActive())
			{
				SceneState.Get<CleanupScreen>().ReleaseResources();
			}
		}

		private void StartReplay()
		{
			// Does nothing unless the parent is a SceneState; it marks the finish tick, then gives
			// the focus biker's race data and the leader rank to the replay menu.
			if (((Core.ControlNode)this).GetParent() is SceneState)
			{
				RaceManager session = SceneState.Get<RaceManager>();
				session.GetWorld().MarkFinishTick();
				RaceReplayStartMenu results = SceneState.Get<RaceReplayStartMenu>();
				results.SelectedTrack = session.GetWorld().FocusBiker.GetRaceData();
				results.RaceSetup = session.ghostManager.LeaderRank;
				this.EnsureRoot<RaceReplayStartMenu>();
			}
		}

		private void BuildScreen()
		{
			// Builds the layout variant name: "public" for public duels; otherwise "private" plus
			// "next" when OnAllLoaded returns a positive count, or "new" when it returns zero, so
			// 3 gives "privatenext".
			bool flag = SceneState.Get<RaceManager>().GetNextSibling() == RaceType.DUEL_PUBLIC;
			string text = flag ? "public" : "private";
			int num = 0;
			if (!flag)
			{
				num = SceneState.Get<FriendDuelMenu>().OnAllLoaded();
				text += ((num > 0) ? "next" : "new");
			}
			List<string> list = new List<string>
			{
				text
			};
			this.ChangeActiveSubstate((GuiLayout)GuiReader.Load(this, "StateGameRaceDuelResult", list));
			this.SetupMenu();
			if (this.LabelInvitations != null)
			{
				// Counts above 99 are shown as "99+".
				this.LabelInvitations.SetText("" + ((num > 99) ? "99+" : num.ToString()));
			}
			// needsRefresh hides the menu bar and starts the replay after a 2.0 delay through
			// AudioService.InvokeLater.
			if (this.needsRefresh)
			{
				SceneState.Get<MenuBarManager>().SetBarVisible(this, false);
				AudioService.InvokeLater(new System.Action(this.StartReplay), 2.0);
			}
			this.ButtonHome.OnClick = new System.Action<Button>(this.OnButtonHome);
			this.ButtonReplay.OnClick = new System.Action<Button>(this.onButtonReplay);
			// Replay is enabled only while the world reports an active race.
			this.ButtonReplay.SetEnabled(SceneState.Get<RaceManager>().GetWorld().IsRaceActive);
			if (this.ButtonNextDuel != null)
			{
				this.ButtonNextDuel.OnClick = new System.Action<Button>(this.OnButtonNewQuickDuel);
			}
			if (this.ButtonNextFriendDuel != null)
			{
				this.ButtonNextFriendDuel.OnClick = new System.Action<Button>(this.OnButtonNextFriendDuell);
			}
			if (this.ButtonNewFriendDuel != null)
			{
				this.ButtonNewFriendDuel.OnClick = new System.Action<Button>(this.OnButtonNewFriendDuel);
			}
			((SceneState)this).GetNextSibling().Refresh();
			RaceManager session = SceneState.Get<RaceManager>();
			DuelStatus status = session.raceSession;
			this.CanvasDuel.Visible = SceneState.Get<RaceManager>().raceSession.ShowDuelCanvas;
			this.LabelP1.SetText(status.Player1.Name);
			this.LabelP2.SetText(status.Player2.Name);
			this.ImageDuel.SetTexture(ResourceLoader.Load(this, "Gui/Textures/BackgroundDuel" + (status.Player1Won ? "P1Wins.png" : "P2Wins.png")) as UnityEngine.Texture2D);
			// Friend duels show FriendWins and add one to the winner; other duels add one only to
			// Player1 when Player1 won, and otherwise show both stored Wins values as they are.
			if (session.GetNextSibling() == RaceType.DUEL_FRIEND)
			{
				if (status.Player1Won)
				{
					this.LabelWinsP1.SetText("" + (status.Player1FriendWins + 1));
					this.LabelWinsP2.SetText("" + status.Player2FriendWins);
					return;
				}
				this.LabelWinsP1.SetText("" + status.Player1FriendWins);
				this.LabelWinsP2.SetText("" + (status.Player2FriendWins + 1));
				return;
			}
			else
			{
				if (status.Player1Won)
				{
					this.LabelWinsP1.SetText((status.Player1.Wins + 1).ToString());
					this.LabelWinsP2.SetText(status.Player2.Wins.ToString());
					return;
				}
				this.LabelWinsP1.SetText(status.Player1.Wins.ToString());
				this.LabelWinsP2.SetText(status.Player2.Wins.ToString());
				return;
			}
		}

		private void OnButtonHome(Button btn)
		{
			this.LaunchRace(false);
		}

		private void onButtonReplay(Button btn)
		{
			// The replay starts only after this screen has been popped.
			this.InvokeAfterPop(new System.Action(this.StartReplay), true);
		}

		private void OnButtonNewQuickDuel(Button btn)
		{
			this.LaunchRace(true);
		}

		private void OnButtonNextFriendDuell(Button btn)
		{
			this.LaunchRace(true);
		}

		private void OnButtonNewFriendDuel(Button btn)
		{
			this.LaunchRace(true);
		}
	}
}
