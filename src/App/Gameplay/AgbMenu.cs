/*
 * Presents the terms-of-use screen: a text that may be split into pages, an accept toggle that
 * gates the Next button, and optional saving of a terms file to the desktop. OnActivate builds the
 * GUI and wires every handler. Pages are loaded only when the paging buttons exist, and
 * SelectIndexText then shows one page at a time. Callers set AgbAccepted before activation, and
 * Next and Back branch on it to open registration or to drop the current profile.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System.Collections.Generic;
using Core;
using Startup;
using App.States;
using App2;
using Client;
using i;
using Magic.Game.Common.Online;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Gameplay
{
	public class AgbMenu : SceneState
	{
		/// <summary>
		/// Set by the activating state, not by the accept toggle. True marks an existing profile
		/// that still has to accept, and it decides the Next and Back paths.
		/// </summary>
		public bool AgbAccepted;
		public Button ButtonAccept;
		[Platform(new MagicPlatform[] { })]
		public Button ButtonLess;
		[Platform(new MagicPlatform[] { })]
		public Button ButtonMore;
		public Button ButtonNext;
		public Button ButtonBack;
		[Platform(new MagicPlatform[] { })]
		public Button ButtonSave;
		public Canvas CanvasContent;
		[Platform(new MagicPlatform[] { })]
		public Canvas CanvasText;
		public Image ImageAccepted;
		public Image ImageDeclined;
		[Platform(new MagicPlatform[] { })]
		public Label LabelPages;
		public Text Text;

		/// <summary>
		/// Scroll driver for CanvasText; it stays null when that canvas is absent, which turns off
		/// scrolling in Tick and the reset after layout.
		/// </summary>
		private CanvasScroller mAgbText;
		private int mAgbIndex;
		private List<KeyValuePair<string, string>> mAgbKeyValuePairs;


		public override void OnDeactivate()
		{
			GetState<MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			GetState<MenuBarManager>().ChangeToState(this);
			KeepActive = true;
			ChangeActiveSubstate(GuiReader.Process(this, "StateMenuAgb"));
			((Control)GetNextSibling()).LayoutCompleted = OnLayoutCompleted;

			if (ButtonMore != null)
			{
				// Sorting compares the keys as strings, so with ten or more pages
				// "StateMenuAgb.Text.10" sorts before "StateMenuAgb.Text.2".
				mAgbKeyValuePairs = StringTable.FindByKeyPattern("^StateMenuAgb.Text.\\d+");
				mAgbKeyValuePairs.Sort(byKey);
				// Starting at -1 keeps the equality guard in SelectIndexText from skipping the
				// first page.
				mAgbIndex = -1;
				SelectIndexText(0);

				ButtonMore.mOnClick = ButtonMoreOnClick;
				ButtonLess.mOnClick = ButtonLessOnClick;
			}
			if (CanvasText != null)
			{
				mAgbText = new CanvasScroller(CanvasText, ScrollPresets.Instance.ScrollSpeedKey);
			}
			if (ButtonSave != null)
			{
				string agbFile = StringTable.TranslateOrDefault("AgbFile", String.Empty);
				ButtonSave.mOnClick = ButtonSaveOnClick;
				// The save button stays disabled when "AgbFile" translates to an empty path.
				ButtonSave.SetEnabledSelf(!String.IsNullOrEmpty(agbFile));
			}
			ButtonBack.mOnClick = ButtonBackOnClick;
			ButtonNext.mOnClick = ButtonNextOnClick;

			ImageAccepted.IsVisible = false;
			ImageDeclined.IsVisible = true;
			ButtonAccept.mOnClick = ButtonAcceptOnClick;
			// Acceptance starts declined, with Next disabled and the declined image shown.
			ButtonNext.SetEnabledSelf(false);
		}

		public override void Tick()
		{
			base.Tick();
			if (mAgbText != null && CanvasContent != null && CanvasContent.IsVisible)
			{
				if (!GetParent())
				{
					mAgbText.Update();
				}
			}
		}

		private void OnLayoutCompleted()
		{
			if (mAgbText != null)
			{
				mAgbText.Reset();
			}
		}

		private void ButtonMoreOnClick(Button aSct)
		{
			SelectIndexText(mAgbIndex + 1);
		}

		private void ButtonLessOnClick(Button aSct)
		{
			SelectIndexText(mAgbIndex - 1);
		}

		private void ButtonSaveOnClick(Button aSct)
		{
			SaveAgbFile();
		}

		private void SaveAgbFile()
		{
			string agbFile = StringTable.TranslateOrDefault("AgbFile", String.Empty);
			if (!String.IsNullOrEmpty(agbFile))
			{
				string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

				if (!String.IsNullOrEmpty(folder))
				{
					// Keeps only the text after the last slash. For example, "docs/agb.pdf" gives
					// index 4 and Substring(5, 7) = "agb.pdf"; with no slash the index is -1 and
					// the whole path is kept.
					int index = agbFile.LastIndexOf("/");
					string name = agbFile.Substring(index + 1, agbFile.Length - index - 1);
					string newFile = folder + "/" + name;
					Logger.CopyFile(agbFile, newFile, true);
					ActivateSubState<MessageState>().Text.SetText(StringTable.Translate("StateMenuAgb.Saved"));
				}
			}
		}

		private void SelectIndexText(int aIndex)
		{
			if (aIndex == mAgbIndex)
				return;
			// Out-of-range requests, such as Less on the first page or More on the last, are
			// ignored.
			if (aIndex < 0 || aIndex >= mAgbKeyValuePairs.Count)
				return;
			mAgbIndex = aIndex;
			if (LabelPages != null)
			{
				LabelPages.SetText((mAgbIndex + 1) + "/" + mAgbKeyValuePairs.Count);
			}
			Text.SetText(mAgbKeyValuePairs[mAgbIndex].Value);
			CanvasText.Position = UnityEngine.Vector2.zero;
		}

		private static int byKey(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
		{
			return x.Key.CompareTo(y.Key);
		}

		private void ButtonNextOnClick(Button aSct)
		{
			GetState<RegisterScreen>().IsNewAccount = !AgbAccepted;
			ChangeToState<RegisterScreen>();
		}

		private void ButtonBackOnClick(Button aSct)
		{
			// An existing profile that leaves without accepting is removed from the store, and the
			// config is saved before this screen closes.
			if (AgbAccepted)
			{
				GetState<ProfileStore>().RemoveCurrentProfile();
				GetState<ProfileStore>().SaveConfig();
				RemoveSelf();
			}
			else if (EnteredFromState is SignupMenuState)
			{
				ChangeToState<SignupMenuState>();
			}
			else
			{
				RemoveSelf(); // back soft key like behaviour in other states
			}
		}

		private void ButtonAcceptOnClick(Button aSct)
		{
			// The Next button's enabled flag is the only acceptance state: each click flips it,
			// and the two images follow.
			bool accepted = !ButtonNext.IsEnabled();
			ButtonNext.SetEnabledSelf(accepted);
			ImageAccepted.IsVisible = accepted;
			ImageDeclined.IsVisible = !ImageAccepted.IsVisible;
		}
	}
}
