/*
 * Runs the state in which a race is played. On activation it caches the HUD controller and the two
 * health states, opens the control hint or a child state depending on Session.CreateScriptProxy(),
 * and always opens CheckHealthState. Each Tick is skipped while that check is active; otherwise
 * editor restart and HUD input (pause, faster, slower) are handled before the base tick.
 * Submitting a result adds gift points when the edition has in-app billing.
 */
using Ads;
using App.Hud;
using App.RaceResults;
using App.Screens;
using Core;
using Startup;
using UnityEngine;

namespace App
{
	/// <summary>Represents the state in which the game race is played.</summary>
	public class RaceFlowState : RaceRacingState
	{
		private bool tempMouse;
		private RaceHudController checkWinner;
		private CheckHealthState yesNoDialog;
		private HealthDisplayState SystemDialog;

		/// <summary>Initializes a new instance of the <see cref="RaceFlowState"/> class.</summary>
		public RaceFlowState()
		{
		}

		/// <inheritdoc />
		protected override void SubmitRaceResult()
		{
			// The base submission runs first; gift points are added only when the edition enables
			// in-app billing.
			base.SubmitRaceResult();
			// If you are entitled to In-App Purchase.
			if (((XmlGameEdition)SceneState.TickGuarded<AppSettings>().edition).InAppBilling)
			{
				if (Session != null && Session.GetWorld() != null)
				{
					var record = Session.GetWorld().FocusBiker.GetRaceData();
					// Gift points are 1000 per lap, e.g. 3 laps give 3000; a replay, which the base
					// submits nothing for, gives none.
					int giftPoints = Session.CreateScriptProxy() ? 0 : record.GetLaps() * 1000;
					SceneState.TickGuarded<HealthEconomy>().AddGiftPoints(giftPoints);
				}
				else
				{
					Core.Logger.Warning("1", null);
				}
			}
		}

		/// <summary>Removes the control hint before returning to the pause state.</summary>
		protected override void ReturnToPause()
		{
			// The hint is removed only when a matching child is found, so pausing without a hint
			// skips the removal.
			if (this.OnChildRemoved(e => e is ControlHintState) != null)
			{
				this.RemoveChild(SceneState.TickGuarded<ControlHintState>());
			}
			base.ReturnToPause();
		}

		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			// Removing the pause or hint re-registers this state; removing the resume screen shows
			// the HUD controls that OnDeactivate hides.
			if (child is RacePauseState || child is ControlHintState)
			{
				SetRegistered(true);
			}
			else if (child is RaceResumeScreen)
			{
				SceneState.TickGuarded<RaceHudController>().SetControlsVisible(true);
			}
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			SceneState.TickGuarded<RaceHudController>().SetControlsVisible(false);
		}

		public override void OnActivate()
		{
			base.OnActivate();
			checkWinner = SceneState.TickGuarded<RaceHud>() as RaceHudController;
			SystemDialog = SceneState.TickGuarded<HealthDisplayState>();
			yesNoDialog = SceneState.TickGuarded<CheckHealthState>();
			// The two checks exclude each other: the hint opens when the call returns false, the
			// child state at 1 when it returns true.
			if (Session.CreateScriptProxy() == false)
			{
				PreUpdate<ControlHintState>();
			}
			if (Session.CreateScriptProxy())
			{
				AddChildStateAt(1);
			}
			// Tick returns early while this check is active, so race input and the base tick wait
			// for it.
			PreUpdate<CheckHealthState>();
		}

		protected override void ChangeSpeedIndex(bool activateTurbo)
		{
			// While time is frozen, speed changes are ignored.
			if (UnityEngine.Time.timeScale == 0)
			{
				return;
			}
			base.ChangeSpeedIndex(activateTurbo);
		}

		public override void OnEvent(object eventObject, ref bool handled)
		{
			base.OnEvent(eventObject, ref handled);
			if (eventObject is GameShopState.ShopActionContext)
			{
				// The retry state is made root first, so the shop opens from it.
				EnsureRoot<ConfirmRetryState>();
				SceneState.TickGuarded<ConfirmRetryState>().ShowConfirm(false);
			}
		}

		public override void BeginRacing()
		{
			if (this.OnChildRemoved(e => e is ControlHintState) != null)
			{
				this.RemoveChild(SceneState.TickGuarded<ControlHintState>());
			}
			SceneState.TickGuarded<RaceHudController>().ActiveControl().SetVisible(true);

			base.BeginRacing();
		}

		public override void Tick()
		{
			if (yesNoDialog != null && yesNoDialog.IsActive())
			{
				return;
			}
			if (Application.isEditor && Session != null)
			{
				// If R still reads as pressed on the next tick, tempMouse blocks a second restart
				// and is then cleared.
				if (Session.CreateScriptProxy() == false && Input.GetKeyDown(KeyCode.R) && tempMouse == false)
				{
					tempMouse = true;
					OpenRestart();
					return;
				}
				tempMouse = false;
			}
			if (this.checkWinner != null)
			{
				// Other input actions fall through, and the base tick runs.
				switch (this.checkWinner.GetInputAction())
				{
					case RaceHudController.HudInputAction.Tap:
						this.ReturnToPause();
						break;
					case RaceHudController.HudInputAction.Faster:
						this.ChangeSpeedIndex(true);
						break;
					case RaceHudController.HudInputAction.Slower:
						this.ChangeSpeedIndex(false);
						break;
				}
			}
			base.Tick();
		}
	}
}
