/*
 * Runs the settings menu: a language button and music, sound and vibration toggles bound to the
 * user config, plus a horizontally swiped row of control-scheme cards. OnActivate loads the
 * config, language list and scheme selector, then RefreshSettings pushes the stored values into
 * the widgets. Each toggle or language press writes the config, and sound changes are also sent to
 * the sound manager. Scheme cards are cloned from a hidden template and laid out side by side once
 * layout completes, and swiping updates SelectedScheme. OnDeactivate calls ApplySchemeSelection,
 * which saves through the selector and announces the result, and then drops the entry list.
 */
using System;
using Magic.Game.Common.User;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Screens
{
	public class SettingsScreen : global::App.OptionsMenu
	{
		/// <summary>
		/// One card in the scheme swiper: a cloned scheme, its label as key, and the cloned canvas
		/// and image that display it.
		/// </summary>
		public struct SchemeEntry
		{
			public global::App.Achievements.TouchDriveInput Scheme;

			public string SchemeKey;

			public Magic.Gui.Unity.Controls.Image Image;

			public Magic.Gui.Unity.Controls.Canvas Canvas;

			public int Index;
		}

		/// <summary>
		/// Raised to the root by ApplySchemeSelection after the selector reports a saved selection,
		/// carrying the value returned by MarkDirty.
		/// </summary>
		public class ResultEvent
		{
			public global::App.Achievements.TouchDriveInput Scheme;
		}

		public Button ButtonLanguage;

		public Canvas CanvasContent;

		public Canvas CanvasMusic;

		public Canvas CanvasSound;

		public Canvas CanvasSwipe;

		public Canvas CanvasSwipeContent;

		public Canvas CanvasVibration;

		public Label LabelLanguageValue;

		/// <summary>
		/// Set by OnSwipeChanged to the entry at the swiper's new index.
		/// </summary>
		public SettingsScreen.SchemeEntry SelectedScheme;

		private global::Widgets.GhostToggle musicToggle;

		private global::Widgets.GhostToggle soundToggle;

		private global::Widgets.GhostToggle vibrationToggle;

		private global::App.ControlSchemeSelector schemeSelector;

		/// <summary>
		/// Position of userConfig.Language within languages; NextLanguage advances it and
		/// RefreshSettings resyncs it.
		/// </summary>
		private int languageIndex;

		/// <summary>
		/// Captured in OnActivate: true only when the profile's OnlineSaved had a value and that
		/// value was true. It gates the OnlineSaved update in ApplySchemeSelection.
		/// </summary>
		private bool resetOnlineSaved;

		/// <summary>
		/// Filled by BuildSchemeEntries in the selector's order, matching the order cards are added
		/// to CanvasSwipeContent; null after OnDeactivate.
		/// </summary>
		private List<SettingsScreen.SchemeEntry> schemes;

		private XmlGameUserConfig userConfig;

		private global::App.Hud.RaceManager raceManager;

		private string[] languages;

		private XmlDictionary<string> controls;

		private global::i.AchievementSwiper swiper;

		public new List<SettingsScreen.SchemeEntry> GetSchemes()
		{
			return this.schemes;
		}

		public override void OnDeactivate()
		{
			global::Startup.SceneState.aM<global::App.Gameplay.UserConfigStore>().ae();
			// Runs before base teardown, while schemeSelector and controls are still assigned.
			this.ApplySchemeSelection();
			this.schemes.Clear();
			this.schemes = null;
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.languages = global::Startup.SceneState.aM<global::Ads.AppSettings>().edition.Languages;
			this.userConfig = (global::Startup.SceneState.aM<global::App.Gameplay.UserConfigStore>().aE() as XmlGameUserConfig);
			this.ButtonLanguage.aQm = new Action<Button>(this.OnLanguagePressed);
			// The toggles must exist before RefreshSettings, which calls B on each of them.
			this.vibrationToggle = new global::Widgets.GhostToggle(this.CanvasVibration, new Action(this.OnVibrationToggled));
			this.musicToggle = new global::Widgets.GhostToggle(this.CanvasMusic, new Action(this.OnMusicToggled));
			this.soundToggle = new global::Widgets.GhostToggle(this.CanvasSound, new Action(this.OnSoundToggled));
			this.RefreshSettings();
			this.raceManager = global::Startup.SceneState.aM<global::App.Hud.RaceManager>();
			// Reuses the race manager's substate as the selector when one exists; otherwise a
			// fresh ControlSchemeSelector is used.
			if (this.raceManager != null && this.raceManager.ResetSubstate() != null)
			{
				this.schemeSelector = (this.raceManager.ResetSubstate() as global::App.ControlSchemeSelector);
			}
			else
			{
				this.schemeSelector = new global::App.ControlSchemeSelector();
			}
			this.controls = global::Startup.SceneState.aM<global::App.States.ProfileStore>().GetCurrentProfile().Controls;
			this.resetOnlineSaved = (this.controls.OnlineSaved.HasValue && this.controls.OnlineSaved.GetValue());
			((Control)(object)this.GetNextSibling()).LayoutCompleted = new Action(this.ScrollToCurrentScheme);
			// Depends on schemeSelector being assigned above, since the cards come from its
			// Schemes().
			this.BuildSchemeEntries();
			this.swiper = new global::i.AchievementSwiper(this.CanvasSwipe, global::i.ScrollPresets.ik.apv, global::i.AchievementSwiper.ii.apN);
			this.swiper.apG = new Action<int, int>(this.OnSwipeChanged);
			this.swiper.apf = new Action<Control, Vector2>(this.OnSwipeClicked);
		}

		public override void Tick()
		{
			base.Tick();
			// The swiper is driven only while CanvasContent exists and is visible and GetParent()
			// yields false.
			if (this.swiper != null && this.CanvasContent != null && this.CanvasContent.IsVisible && !this.GetParent())
			{
				this.swiper.Update();
			}
		}

		/// <summary>
		/// Places card i at x = i × its own width, so 300-wide cards sit at 0, 300 and 600. It then
		/// hands the card at the selector's SchemeIndex to the swiper, falling back to card 0 when
		/// no index matches. At least one entry is required, since element 0 is read first.
		/// </summary>
		protected void ScrollToCurrentScheme()
		{
			SettingsScreen.SchemeEntry current = this.GetSchemes()[0];
			for (int i = 0; i < this.GetSchemes().Count; i++)
			{
				SettingsScreen.SchemeEntry entry = this.GetSchemes()[i];
				entry.Canvas.SetX(i * entry.Canvas.GetBounds().width);
				if (i == this.schemeSelector.SchemeIndex())
				{
					current = this.GetSchemes()[i];
				}
			}
			this.swiper.A();
			this.swiper.a(current.Canvas);
		}

		private void OnSwipeClicked(Control control, Vector2 position)
		{
			// Only reacts when the click landed on a control.
			if (control != null)
			{
				this.al<global::App.OptionsMenu>();
			}
		}

		private void OnSwipeChanged(int index, int previousIndex)
		{
			// Looks the entry up in schemes by the swiper's index, relying on list order matching
			// card order.
			this.SelectedScheme = this.GetSchemes()[index];
		}

		private void NextLanguage()
		{
			// Wraps around: with three languages, index 2 becomes 0.
			this.languageIndex = (this.languageIndex + 1) % this.languages.Length;
			this.userConfig.Language = this.languages[this.languageIndex];
			// After the config change, a LocaleTag root event is raised and the new language is
			// copied to any active connection.
			global::Startup.SceneState.aM<global::i.iC>().ah();
			global::Core.ControlNode.RaiseRootEvent(new global::App2.Locale.LocaleTag(), true);
			if (global::Startup.SceneState.aM<global::App.Gameplay.StateNetworkTransfer>().GetActiveConnection() != null)
			{
				global::Startup.SceneState.aM<global::App.Gameplay.StateNetworkTransfer>().GetActiveConnection().atn = this.userConfig.Language;
			}
			this.RefreshSettings();
		}

		private void ToggleMusic()
		{
			global::Startup.SoundGroupManager.SoundGroup group = global::Startup.SoundGroupManager.SoundGroup.MUSIC;
			bool on = this.IsSoundOn(group);
			on = !on;
			this.SetSoundOn(group, on);
		}

		private void ToggleSound()
		{
			global::Startup.SoundGroupManager.SoundGroup group = global::Startup.SoundGroupManager.SoundGroup.PLAYER;
			bool on = this.IsSoundOn(group);
			on = !on;
			this.SetSoundOn(group, on);
		}

		/// <summary>
		/// A group with no stored entry counts as on; otherwise only a value of exactly 1 does, so
		/// a stored 0.5 reads as off.
		/// </summary>
		private bool IsSoundOn(global::Startup.SoundGroupManager.SoundGroup group)
		{
			SoundGroupPair pair = this.userConfig.SoundVolumes.Find(delegate(SoundGroupPair candidate)
			{
				return candidate.Id == group.ToString();
			});
			return pair == null || pair.Value == 1f;
		}

		private void RefreshSettings()
		{
			// If the stored language is not in the list, languageIndex keeps its previous value.
			for (int i = 0; i < this.languages.Length; i++)
			{
				if (this.userConfig.Language == this.languages[i])
				{
					this.languageIndex = i;
					break;
				}
			}
			this.vibrationToggle.B(this.userConfig.Vibration);
			this.musicToggle.B(this.IsSoundOn(global::Startup.SoundGroupManager.SoundGroup.MUSIC));
			this.soundToggle.B(this.IsSoundOn(global::Startup.SoundGroupManager.SoundGroup.PLAYER));
			// The label text comes from the string table key "Lang-" plus the language code.
			this.LabelLanguageValue.A(global::App2.StringTable.Translate("Lang-" + this.userConfig.Language));
		}

		private void BuildSchemeEntries()
		{
			this.schemes = new List<SettingsScreen.SchemeEntry>();
			global::Magic.Gui.Unity.Controls.Control control = (global::Magic.Gui.Unity.Controls.Control)(object)this.GetNextSibling();
			// The CanvasControl template stays hidden and is cloned once per scheme; a label L
			// yields the id ContentL and the texture Gui/Textures/SchemeL.png.
			global::Magic.Gui.Unity.Controls.Canvas template = control.GetControlById<global::Magic.Gui.Unity.Controls.Canvas>("CanvasControl");
			template.IsVisible = false;
			foreach (global::App.Achievements.TouchDriveInput scheme in this.schemeSelector.Schemes())
			{
				global::Magic.Gui.Unity.Controls.Canvas canvas = template.Clone(true) as global::Magic.Gui.Unity.Controls.Canvas;
				this.CanvasSwipeContent.AddChild(canvas);
				canvas.IsVisible = true;
				canvas.SetId("Content" + scheme.Label);
				global::Magic.Gui.Unity.Controls.Image image = canvas.GetControlById<global::Magic.Gui.Unity.Controls.Image>("ImageControls");
				image.A(global::App.Configuration.ResourceLoader.A(this, "Gui/Textures/Scheme" + scheme.Label + ".png") as Texture2D);
				// The stored scheme is a clone, not the selector's own instance.
				SettingsScreen.SchemeEntry item = new SettingsScreen.SchemeEntry
				{
					Scheme = (global::App.Achievements.TouchDriveInput)scheme.Clone(),
					SchemeKey = scheme.Label,
					Canvas = canvas,
					Image = image
				};
				item.Canvas.IsVisible = true;
				this.GetSchemes().Add(item);
			}
		}

		private void ApplySchemeSelection()
		{
			if (this.schemeSelector != null)
			{
				// Only a successful save raises ResultEvent and, while the race manager is active,
				// forwards the scheme to the race HUD.
				bool saved = this.schemeSelector.SaveSelection();
				if (saved)
				{
					global::Core.ControlNode.RaiseRootEvent(new SettingsScreen.ResultEvent{
						Scheme = this.schemeSelector.MarkDirty()
					}, true);
					if (((global::Core.ControlNode)global::Startup.SceneState.aM<global::App.Hud.RaceManager>()).IsActive())
					{
						global::Startup.SceneState.aM<global::App.Hud.RaceHud>().HandleRivalEvent(this.schemeSelector.MarkDirty());
					}
				}
				// When OnlineSaved was true at activation, it stays true only if nothing was saved
				// here; a successful save sets it to false.
				if (this.resetOnlineSaved)
				{
					this.controls.OnlineSaved = !saved;
				}
			}
		}

		/// <summary>
		/// Finds or adds the SoundVolumes entry keyed by the group's enum name, storing 1 for on
		/// and 0 for off, then applies the same value through SoundGroupManager.SetVolume.
		/// </summary>
		private void SetSoundOn(global::Startup.SoundGroupManager.SoundGroup group, bool on)
		{
			SoundGroupPair pair = this.userConfig.SoundVolumes.Find(delegate(SoundGroupPair candidate)
			{
				return candidate.Id == group.ToString();
			});
			float value = on ? 1f : 0f;
			if (pair != null)
			{
				pair.Value = value;
			}
			else
			{
				this.userConfig.SoundVolumes.Add(new SoundGroupPair
				{
					Id = group.ToString(),
					Value = value
				});
			}
			global::Startup.SceneState.aM<global::Startup.SoundGroupManager>().SetVolume(group, value);
		}

		private void OnLanguagePressed(Button button)
		{
			this.NextLanguage();
		}

		private void OnVibrationToggled()
		{
			this.userConfig.Vibration = !this.userConfig.Vibration;
		}

		private void OnMusicToggled()
		{
			this.ToggleMusic();
		}

		private void OnSoundToggled()
		{
			this.ToggleSound();
		}
	}
}
