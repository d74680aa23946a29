/*
 * Supplies a scripted list of menu entries and a filter for log messages to ignore. CreateEntries
 * returns one long array in which each entry is tied to a screen or state type and, for buttons,
 * to a control name and an optional label. The array's order groups the steps into blocks by
 * track, weather and mode. Three delegates built at the top are reused across many entries.
 * IsKnownNoiseMessage is a separate check that returns true when a message contains any substring
 * from a fixed list.
 */
using System;
using UnityEngine;

using Core;
using Startup;

using App.States;
using j;
using i;

using App.RaceResults;
using App2;
using App.Hud;
using App.Gameplay;
using App.Screens;

using App.FriendDuels;

using K;

#region Assets/Script/Client/App/MenuCatalog.cs
namespace App
{
	/// <summary>
	/// The class keeps no fields, so every CreateEntries call builds a new array and new delegates.
	/// </summary>
	public class MenuCatalog : MenuProviderBase
	{
		/// <summary>
		/// The context is read only for the four registration text inputs. B(), a() and A() run
		/// here while the array is built, so their results are fixed before any entry is used. The
		/// password and confirm fields each take the result of a separate a() call.
		/// </summary>
		public override MenuEntry[] CreateEntries(MenuContext context)
		{
			// This method group conversion binds to the RaceRacingState instance fetched now. All
			// three online blocks therefore call BeginRacing on that one object, even if a later
			// lookup would return another instance.
			Action beginRacing = SceneState.TickGuarded<RaceRacingState>().BeginRacing;
			// Unlike beginRacing, this lambda looks up AppInitState each time it runs and passes
			// null. The heal lambdas in the array defer their HealthEconomy lookup the same way.
			Action initApp = delegate() { SceneState.TickGuarded<AppInitState>().A(null); };
			// A shared do-nothing action, so the entries that take it carry a type but run no
			// code.
			Action idle = delegate() { };
			
			// The array opens with license, location, main-menu and options buttons. For each of
			// the Wen, Bor and Gro prefixes it then has sun, snow and ice training blocks built
			// from weather, initApp and training buttons. These are followed by loading-time,
			// start, key, FPS and memory entries under that track's scene prefix, then heal and
			// back entries. Registration, three Gro online blocks using beginRacing, a
			// track-selection memory entry, a DelayEntry of 11.0, a root escape event and a
			// confirm close the list. Blocks are repeated literally, so changing one track means
			// changing each copy.
			return new MenuEntry[] {
				new SeparatorEntry(),
 				new ButtonEntry(typeof(LicenseMenu), "ButtonOk", string.Empty),
 				new ActionButtonEntry(typeof(HealthEconomy), delegate() { SceneState.TickGuarded<HealthEconomy>().FullyHeal(); }, " ski: set full health"),
 				new ButtonEntry(typeof(LocationSelectState), "ButtonOk"),
 				new ButtonEntry(typeof(MainMenuState), "ButtonToggleMenu", "Open Bar Menu"),
 				new ButtonEntry(typeof(MainMenuState), "ButtonSettings", "Options"),
 				new ButtonEntry(typeof(OptionsMenu), "ButtonLanguage"),
 				new ButtonEntry(typeof(OptionsMenu), "ButtonLanguage"),
 				new ButtonEntry(typeof(OptionsMenu), "ButtonLanguage"),
				new ButtonEntry(typeof(OptionsMenu), "ButtonLanguage"),
				new ButtonEntry(typeof(OptionsMenu), "ButtonLanguage"),
				new ButtonEntry(typeof(OptionsMenu), "ButtonVibration"),
				new ButtonEntry(typeof(OptionsMenu), "ButtonMusic"),
				new ButtonEntry(typeof(OptionsMenu), "ButtonMusic"),
				new ButtonEntry(typeof(OptionsMenu), "ButtonSound"),
				new ButtonEntry(typeof(OptionsMenu), "ButtonSound"),
				new ButtonEntry(typeof(MainMenuState), "ButtonBack"),
				
				new ButtonEntry(typeof(MainMenuState), "ButtonModeDefault", "Kiz sun training & start menu settings"),
				new SwipeButtonEntry(typeof(TrackSelectionScreen), "ButtonSwipeLess", "Kiz sun training"),
				new SwipeButtonEntry(typeof(TrackSelectionScreen), "ButtonSwipeLess", "Kiz sun training"),
				new SwipeButtonEntry(typeof(TrackSelectionScreen), "ButtonSwipeLess", "Wen sun training"),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),

				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Wen snow training"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Wen ice training"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),

				new LoadingTimeEntry(typeof(RaceStartMenu), "SC.WEN.", "Wengen Loading Time"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonStart"),
				new KeyEntry(typeof(RaceRacingState), KeyCode.None, "WenStartTap"),
				new FpsEntry(typeof(RaceRacingState), 5.0f, "SC.WEN.", "WenStartMenuFPS"),
				new KeyEntry(typeof(RaceRacingState), KeyCode.Escape, "WenEscapePressed"),
				new MemoryEntry(typeof(RacePauseState), "SC.WEN.", "Wen Memory"),
				
				new ActionButtonEntry(typeof(HealthEconomy), delegate() { SceneState.TickGuarded<HealthEconomy>().FullyHeal(); }, " ski: set full health"),
				new ButtonEntry(typeof(RacePauseState), "ButtonBack"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				new SwipeButtonEntry(typeof(TrackSelectionScreen), "ButtonSwipeLess", "Bor sun training"),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),

				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Bor snow training"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Bor ice training"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),

				new LoadingTimeEntry(typeof(RaceStartMenu), "SC.BOR.", "Bormio Loading Time"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonStart"),
				new KeyEntry(typeof(RaceRacingState), KeyCode.None, "BorStartTap"),
				new FpsEntry(typeof(RaceRacingState), 5.0f, "SC.BOR.", "BorStartMenuFPS"),
				new KeyEntry(typeof(RaceRacingState), KeyCode.Escape, "BorEscapePressed"),
				new MemoryEntry(typeof(RacePauseState), "SC.BOR.", "Bor Memory"),
				
				new ActionButtonEntry(typeof(HealthEconomy), delegate() { SceneState.TickGuarded<HealthEconomy>().FullyHeal(); }, " ski: set full health"),
				new ButtonEntry(typeof(RacePauseState), "ButtonBack"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				
				new SwipeButtonEntry(typeof(TrackSelectionScreen), "ButtonSwipeLess", "Gro sun training"),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),

				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Gro snow training"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Gro ice training"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonTraining"),

				new LoadingTimeEntry(typeof(RaceStartMenu), "SC.GRO.", "Gröden Loading Time"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonStart"),
				new KeyEntry(typeof(RaceRacingState), KeyCode.None, "GroStartTap"),
				new FpsEntry(typeof(RaceRacingState), 5.0f, "SC.GRO.", "GroStartMenuFPS"),
				new KeyEntry(typeof(RaceRacingState), KeyCode.Escape, "GroEscapePressed"),
				new MemoryEntry(typeof(RacePauseState), "SC.GRO.", "Gro Memory"),
				
				new ActionButtonEntry(typeof(HealthEconomy), delegate() { SceneState.TickGuarded<HealthEconomy>().FullyHeal(); }, " ski: set full health"),
				new ButtonEntry(typeof(RacePauseState), "ButtonBack"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),

				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather"),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonQualification", "Registration"),
				new ButtonEntry(typeof(SignupMenuState), "ButtonRegister"),
				new ButtonEntry(typeof(AgbMenu), "ButtonAccept"),
				new ButtonEntry(typeof(AgbMenu), "ButtonNext"),
				new TextInputEntry(typeof(RegisterScreen), "TextInputNickname", context.B()),
				new TextInputEntry(typeof(RegisterScreen), "TextInputPassword", context.a()),
				new TextInputEntry(typeof(RegisterScreen), "TextInputConfirm", context.a()),
				new TextInputEntry(typeof(RegisterScreen), "TextInputEmail", context.A()),
				new ButtonEntry(typeof(RegisterBasicScreen), "ButtonNext"),
				new ButtonEntry(typeof(BonusMessageScreen), "ButtonCancel"),
				new ButtonEntry(typeof(MessageState), "ButtonOk"),
				
				new ButtonEntry(typeof(RaceStartMenu), "ButtonStart", "Gro sun online"),
				new ActionButtonEntry(typeof(RaceRacingState), beginRacing),
				new ButtonEntry(typeof(DisqualifiedScreen), "ButtonReplay"),
				new ButtonEntry(typeof(DisqualifiedScreen), "ButtonBack"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Gro snow online"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonQualification"),

				new ButtonEntry(typeof(RaceStartMenu), "ButtonStart"),
				new ActionButtonEntry(typeof(RaceRacingState), beginRacing),
				new ButtonEntry(typeof(DisqualifiedScreen), "ButtonReplay"),
				new ButtonEntry(typeof(DisqualifiedScreen), "ButtonBack"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonWeather", "Gro ice online"),
				new ActionButtonEntry(typeof(TrackSelectionScreen), initApp),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonQualification"),

				new ButtonEntry(typeof(RaceStartMenu), "ButtonStart"),
				new ActionButtonEntry(typeof(RaceRacingState), beginRacing),
				new ButtonEntry(typeof(DisqualifiedScreen), "ButtonReplay"),
				new ButtonEntry(typeof(DisqualifiedScreen), "ButtonBack"),
				new ButtonEntry(typeof(RaceStartMenu), "ButtonBack"),
				
				new ActionButtonEntry(typeof(TrackSelectionScreen), idle),
				new MemoryEntry(typeof(TrackSelectionScreen), "SC.MENU.", "Menu Track Selection Memory"),
				new ButtonEntry(typeof(TrackSelectionScreen), "ButtonBack"),
				
				new DelayEntry(typeof(MainMenuState), 11.0f),
				new ActionButtonEntry(typeof(MainMenuState), delegate() { ControlNode.RaiseRootEvent(new EscapeKeyBinding(), true); }),
				new ButtonEntry(typeof(ConfirmScreen), "ButtonOk")
			};
		}
		
		/// <summary>
		/// Matching uses string.Contains(string), which is ordinal and case-sensitive, so a message
		/// that differs only in letter case is not treated as noise. A null message throws
		/// NullReferenceException.
		/// </summary>
		public override bool IsKnownNoiseMessage(string message)
		{
			// A single substring hit returns true. The short "X=" entry matches any text
			// containing it, so "pos X=3" counts as noise just like the listed error texts. The
			// order only affects how soon || stops, not the result.
			return message.Contains("CreateFromString failed.") ||
            message.Contains("Number overflow.") ||
			message.Contains("Exception of type 'ProtoBuf.ProtoException' was thrown.") ||
			message.Contains("CreateSkier: ghost could not be created, invalid ski data") ||
			message.Contains("X=") ||
				
			message.Contains("Physic is asynchron!") ||
			message.Contains("There is no DetailTexture with index") ||
			message.Contains("There is no ColorblendTexture with index") ||

			message.Contains("error, no banner found for non-removeable slot") ||
			message.Contains("could not find bannerId for group") ||
			message.Contains("error, adgroup for slot -1 is null")
				;
		}
	}
}
#endregion
