using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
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
	/// <summary>Represents a state to choose the ghost a game race is played against.</summary>
	public class GhostReplayState : RaceLoadingScreen
	{
		public Button ButtonGhostType;
		public Button ButtonReplay;
		public Canvas CanvasSearch;
		public Canvas CanvasShowGhost;
		public Label LabelGhostTypeValue;
		public TextInput TextInput;
		protected List<Ghost.GhostModes> ghostModeList;
		private GhostToggle _switchShowGhost;
		protected RaceManager raceSession;
		protected bool showGhost;
		protected Ghost.GhostModes ghostMode;
		protected string lastSearchText;

		/// <summary>Initializes a new instance of the <see cref="GhostReplayState"/> class.</summary>
		public GhostReplayState()
		{
		}

		/// <summary>Plays the downloaded ghost once its transfer state is removed.</summary>
		/// <param name="child">The <see cref="ControlNode"/> element that was removed.</param>
		public override void OnChildRemoved(ControlNode child)
		{
			base.OnChildRemoved(child);
			StateNetworkTransfer transfer = child as StateNetworkTransfer;
			// The ghost is played only when the removed transfer reports it was not aborted; any
			// other child is ignored.
			if (transfer != null && !transfer.GetIsAborted())
			{
				var pair = transfer.GetChildrenOfType<Ghost>();
				if (pair != null)
				{
					// Right holds the downloaded ghost entry that is handed to the replay.
					PlayGhost(pair.Right);
				}
			}
		}

		/// <summary>Saves the ghost settings.</summary>
		public override void OnDeactivate()
		{
			XmlGameUserConfig config = SceneState.TickGuarded<UserConfigStore>().GetConfig() as XmlGameUserConfig;
			if (config != null)
			{
				config.ShowGhost = showGhost;
				// Mode and parameter are stored only while the search canvas is visible; otherwise
				// the saved mode stays as it was.
				if (CanvasSearch.IsVisible)
				{
					config.GhostMode = ghostMode.ToString();
					// A hidden text input stores an empty parameter, so modes without input never
					// keep stale text.
					config.GhostParam = TextInput.IsVisible ? TextInput.GetText() : String.Empty;
					raceSession.GhostMode = ghostMode;
					raceSession.GhostParam = TextInput.IsVisible ? TextInput.GetText() : String.Empty;
				}
				SceneState.TickGuarded<UserConfigStore>().SaveConfig();
			}
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Marks the start menu's ghost list as changed so it refreshes after this state.
			SceneState.TickGuarded<RaceStartMenu>().GhostsChanged = true;

			raceSession = SceneState.TickGuarded<RaceManager>();
			// Order of this list sets the cycle order of the ghost type button; modes outside it
			// are never selectable.
			ghostModeList = new List<Ghost.GhostModes> { Ghost.GhostModes.NEXT, Ghost.GhostModes.BEST, Ghost.GhostModes.OWN, Ghost.GhostModes.RANK, Ghost.GhostModes.NAME, Ghost.GhostModes.TIME };
			ChangeActiveSubstate((GuiLayout)GuiReader.Load(this, "StateGameRaceGhost", null));
			_switchShowGhost = new GhostToggle(CanvasShowGhost, ShowGhost);

			// We set functionality.
			ButtonGhostType.OnTouchUp = OnGhostTypeButton;
			ButtonReplay.OnTouchUp = OnReplayButton;

			// We load ghost configuration.
			XmlGameUserConfig config = (XmlGameUserConfig)SceneState.TickGuarded<UserConfigStore>().GetConfig();
			showGhost = config.ShowGhost;
			// We set the Switch "Show Ghost" to its correct position.
			_switchShowGhost.SetValue(showGhost);

			// The session's mode wins over the saved config unless it is UNKNOWN or not in the
			// list.
			if (raceSession.GhostMode != Ghost.GhostModes.UNKNOWN && ghostModeList.Contains(raceSession.GhostMode))
			{
				ghostMode = raceSession.GhostMode;
			}
			else
			{
				var result = Logger.TryParseEnum(config.GhostMode, ref ghostMode);
				result = result && ghostModeList.Contains(ghostMode);
				// An unparsable or unsupported saved mode falls back to NEXT.
				if (result == false) ghostMode = Ghost.GhostModes.NEXT;
			}
			LabelGhostTypeValue.SetText(StringTable.Translate(LabelGhostTypeValue.GetFullId() + "." + ghostMode));
			TextInput.SetText(config.GhostParam);
			// Only NAME, RANK and TIME take a parameter; RANK accepts digits only and TIME is 3 to
			// 7 characters, e.g. "01:00.0".
			TextInput.IsVisible = ghostMode == Ghost.GhostModes.NAME || ghostMode == Ghost.GhostModes.RANK || ghostMode == Ghost.GhostModes.TIME;
			TextInput.InputFilter = ghostMode == Ghost.GhostModes.RANK ? "digits" : String.Empty;
			TextInput.MaxLength = ghostMode == Ghost.GhostModes.TIME ? 7 : Int32.MaxValue;
			TextInput.MinLength = ghostMode == Ghost.GhostModes.TIME ? 3 : 1;
		}

		public override void Tick()
		{
			base.Tick();
			// Validation runs only when the text or ghost mode changed since the last tick, not every frame.
			if (lastSearchText != TextInput.GetText())
			{
				lastSearchText = TextInput.GetText();
				// Replay is always enabled when no parameter is needed.
				ButtonReplay.SetEnabledSelf(TextInput.IsVisible == false || _isInputTextGhostModeCorrect());
			}
		}

		/// <summary>Toggle the current ghost mode.</summary>
		private void SelectNextGhostMode()
		{
			var count = ghostModeList.Count;
			// Wraps to the first mode after the last, e.g. TIME (index 5) goes to index 6, which
			// equals the count and becomes 0 for NEXT.
			var index = ghostModeList.FindIndex(_isGhostModeSelected) + 1;
			index = index == count ? 0 : index;
			ghostMode = ghostModeList[index];
			LabelGhostTypeValue.SetText(StringTable.Translate(LabelGhostTypeValue.GetFullId() + "." + ghostMode));
			// TIME starts with a valid default so the replay button is usable at once; other modes
			// start empty.
			TextInput.SetText(ghostMode == Ghost.GhostModes.TIME ? "01:00.0" : String.Empty);
			lastSearchText = null;
			TextInput.IsVisible = ghostMode == Ghost.GhostModes.NAME || ghostMode == Ghost.GhostModes.RANK || ghostMode == Ghost.GhostModes.TIME;
			TextInput.InputFilter = ghostMode == Ghost.GhostModes.RANK ? "digits" : String.Empty;
			TextInput.MaxLength = ghostMode == Ghost.GhostModes.TIME ? 7 : Int32.MaxValue;
			TextInput.MinLength = ghostMode == Ghost.GhostModes.TIME ? 3 : 1;
		}

		/// <summary>Loads the ghost depending on ghost mode selected.</summary>
		private void LoadGhost()
		{
			// We check what type of ghost we are going to play.
			var sponsorRaceSlot = raceSession.StartPosition;
			// A start position of -1 means a normal race keyed by position, weather and game mode;
			// any other value is a sponsor race slot.
			if (sponsorRaceSlot == -1)
			{
				SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(new Ghost((SceneState)null, ghostMode, TextInput.GetText(), raceSession.Position, (int)raceSession.Weather, raceSession.RaceGameMode));
			}
			else
			{
				SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(new Ghost((SceneState)null, ghostMode, TextInput.GetText(), sponsorRaceSlot, false));
			}
			// Opens the transfer state; its removal later triggers OnChildRemoved to play the
			// ghost.
			PreUpdate<StateNetworkTransfer>();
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
				// The session's children are cleared so the replay menu becomes its only child.
				raceSession.RemoveAllChildren();
				raceSession.AddChild(replayMenu);
			}
			else
			{
				PreUpdate<ErrorScreen>().Text.SetText(StringTable.Translate("StateGameRaceGhost.InvalidGhost"));
			}
		}

		/// <summary>Determines wether the required parameter for the setted ghost is input correctly or not.</summary>
		/// <returns><c>true</c> if the paramer is corectly setted; otherwise, <c>false</c>.</returns>
		private Boolean _isInputTextGhostModeCorrect()
		{
			// Minutes and seconds take up to two digits and tenths up to one; the unescaped dot
			// accepts any character as separator.
			return TextInput.IsInputValid() && (ghostMode != Ghost.GhostModes.TIME || Regex.IsMatch(TextInput.GetText(), "^\\d{0,2}:\\d{0,2}.\\d{0,1}$"));
		}

		// Event listener.

		/// <summary>Handles TouchUp event on <see cref="CanvasShowGhost"/>.</summary>
		private void ShowGhost()
		{
			ToggleShowGhost();
		}

		/// <summary>Handles TouchUp event on <see cref="ButtonGhostType"/>.</summary>
		/// <param name="button">The <see cref="Button" /> button that raised the event.</param>
		private void OnGhostTypeButton(Button button)
		{
			// We switch from one ghost type to the next one.
			SelectNextGhostMode();
		}

		/// <summary>Handles TouchUp event on <see cref="ButtonReplay"/>.</summary>
		/// <param name="button">The <see cref="Button" /> button that raised the event.</param>
		private void OnReplayButton(Button button)
		{
			// We try to download the ghost data an run the game race.
			LoadGhost();
		}

		/// <summary>Verifies if is current selected ghost mode.</summary>
		/// <param name="ghostMode">The ghost mode to be check its select state.</param>
		/// <returns><c>true</c> if the ghost mode is the current selected one; otherwise, <c>false</c>.</returns>
		private Boolean _isGhostModeSelected(Ghost.GhostModes ghostMode)
		{
			return ghostMode.Equals(this.ghostMode);
		}
	}
}
