using System;
using App.Achievements;
using App.Gameplay;
using App.Hud;
using App.RaceResults;
using App.States;
using App2;
using Client;
using Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Startup;
using Widgets;

namespace App
{
	/// <summary>Represents a state containing the controls to handle the saved ghost of a race.</summary>
	public class GhostTrainingState : RaceIntroScreen
	{
		public Button ButtonDelete;
		public Button ButtonReplayOwnGhost;
		public Canvas CanvasShowGhost;
		private GhostToggle _switchShowGhost;
		protected XmlGameUserConfig userConfig;
		protected XmlGameOfflineProfile offlineProfile;
		protected RaceManager raceSession;
		protected bool showGhost;

		/// <summary>Initializes a new instance of the <see cref="GhostTrainingState"/> class.</summary>
		public GhostTrainingState()
		{
		}

		/// <inheritdoc />
		public override void OnDeactivate()
		{
			// Nothing is saved when the state was never activated and has no config.
			if (userConfig != null)
			{
				userConfig.ShowGhost = showGhost;
				SceneState.TickGuarded<UserConfigStore>().SaveConfig();
			}
			base.OnDeactivate();
		}

		/// <inheritdoc />
		public override void OnActivate()
		{
			base.OnActivate();

			raceSession = SceneState.TickGuarded<RaceManager>();
			ChangeActiveSubstate((GuiLayout)GuiReader.Load(this, "StateGameRaceGhostTraining", null));

			userConfig = (XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().GetConfig();
			_switchShowGhost = new GhostToggle(CanvasShowGhost, ShowGhost);

			// We set functionality.
			ButtonReplayOwnGhost.OnTouchUp = ButtonReplayOwn;
			ButtonDelete.OnTouchUp = DeleteGhost;

			showGhost = userConfig.ShowGhost;
			_switchShowGhost.SetValue(showGhost);

			var trackIdentifier = raceSession.TrackId;
			var weatherIdentifier = raceSession.Weather;
			var gameMode = raceSession.RaceGameMode;
			var data = String.Empty;
			offlineProfile = (XmlGameOfflineProfile)SceneState.TickGuarded<OfflineProfileStore>().GetCurrentOfflineProfile();
			// The training ghost is keyed by track, weather and game mode together.
			var ghostPair = offlineProfile.GetTrainingGhost(trackIdentifier, weatherIdentifier, gameMode);
			if (ghostPair != null)
			{
				data = ghostPair.Data;
			}

			// With no stored data the toggle, delete and replay controls are all disabled.
			var hasGhost = String.IsNullOrEmpty(data) == false;
			_switchShowGhost.SetInteractable(hasGhost);
			ButtonDelete.SetEnabledSelf(hasGhost);
			ButtonReplayOwnGhost.SetEnabledSelf(hasGhost);
			CanvasShowGhost.SetEnabledSelf(String.IsNullOrEmpty(data) == false);
		}

		/// <summary>Removed the current track game race ghost stored in profile.</summary>
		private void DeleteTrainingGhost()
		{
			var trackIdentifier = raceSession.TrackId;
			var weatherIdentifier = raceSession.Weather;
			var gameMode = raceSession.RaceGameMode;
			offlineProfile.RemoveTrainingGhost(trackIdentifier, weatherIdentifier, gameMode);

			// Controls are disabled straight away so the removed ghost cannot be replayed or
			// deleted twice.
			ButtonDelete.SetEnabledSelf(false);
			_switchShowGhost.SetInteractable(false);
			ButtonReplayOwnGhost.SetEnabledSelf(false);
			CanvasShowGhost.SetEnabledSelf(false);
		}

		/// <summary>Loads ghost from <see cref="XmlGameOfflineProfile"/> profile.</summary>
		private void ReplayTrainingGhost()
		{
			var trackIdentifier = raceSession.TrackId;
			var weatherIdentifier = raceSession.Weather;
			var gameMode = raceSession.RaceGameMode;
			var data = String.Empty;
			var ghostPair = offlineProfile.GetTrainingGhost(trackIdentifier, weatherIdentifier, gameMode);
			if (ghostPair != null)
			{
				data = ghostPair.Data;
			}
			// Missing data is passed on as an empty string, which PlayGhost reports as an invalid
			// ghost when loading fails.
			var ghostModePair = new Ghost.GhostEntryData
			{
				Data = data
			};
			PlayGhost(ghostModePair);
		}

		/// <summary>Toggle between <see langword="true"/> and <see langword="false"/> value for showing or not ghost.</summary>
		private void ToggleShowGhost()
		{
			showGhost = !showGhost;
		}

		/// <summary>Starts the replay of the given ghost.</summary>
		/// <param name="ghostPair">The ghost data to be replayed.</param>
		private void PlayGhost(Ghost.GhostEntryData ghostPair)
		{
			var replayMenu = SceneState.TickGuarded<RaceReplayStartMenu>();
			if (RaceRecord.TryLoad(ghostPair.Data, out replayMenu.SelectedTrack))
			{
				replayMenu.ReplayMode = true;
				raceSession.RemoveAllChildren();
				raceSession.AddChild(replayMenu);
			}
			else
			{
				PreUpdate<ErrorScreen>().Text.SetText(StringTable.Translate("StateGameRaceGhost.InvalidGhost"));
			}
		}

		// Event listener.

		/// <summary>Handles TouchUp event on <see cref="CanvasShowGhost"/>.</summary>
		private void ShowGhost()
		{
			ToggleShowGhost();
		}

		/// <summary>Handles TouchUp event on <see cref="ButtonReplayOwnGhost"/>.</summary>
		/// <param name="button">The <see cref="Button" /> button that raised the event.</param>
		private void ButtonReplayOwn(Button button)
		{
			// Loads ghost from XmlGameOfflineProfile profile
			// and tries to run the game race with it.
			ReplayTrainingGhost();
		}

		/// <summary>Handles TouchUp event on <see cref="ButtonDelete"/>.</summary>
		/// <param name="button">The <see cref="Button" /> button that raised the event.</param>
		private void DeleteGhost(Button button)
		{
			DeleteTrainingGhost();
		}
	}
}
