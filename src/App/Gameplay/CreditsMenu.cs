/*
 * Scrolls the credits text up from the bottom of the screen and shows a revision line. That line
 * holds the project revision, the update version when updates are enabled, and the runtime
 * configuration when a debug cheat file is present. Tick advances the position and repositions the
 * text. The screen returns to the state it was entered from when the text has left the top, on a
 * click inside CanvasClickArea, on Back, or when a child is removed.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using Startup;
using App.Configuration;
using App2;
using ClientUpdate;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Gameplay
{
	public class CreditsMenu : SceneState
	{
		public Button ButtonBack;
		public Canvas CanvasClickArea;
		public Text TextRevision;

		private LinkedList<Text> mCreditsTexts;
		private float mCreditsPosition;
		private float mCreditsScrollSpeed;
		
		public override void OnActivate()
		{
			ChangeActiveSubstate(GuiReader.Process(this, "StateMenuCredits"));
			GetNextSibling().Init();
			ButtonBack.mOnClick = ButtonBackOnClick;
			String revision = GetState<AppConfig>().Project.SvnRevision;
			
			if (GetState<UpdateManager>().IsEnabled())
			{
				revision += " v" + GetState<UpdateManager>().CurrentVersion();
			}
			if (Logger.IsCheatFileAvailable(DebugFlags.BLACK_TOP_SELECTED))
			{
				revision += "\n" + Logger.RuntimeConfiguration().ToString();
			}

			TextRevision.SetText(revision);
			var lScreen = GetNextSibling() as Control;
			if (lScreen != null)
			{
				mCreditsTexts = new LinkedList<Text>();
				mCreditsTexts.AddFirst(lScreen.GetControlById<Text>("Text"));

				lScreen.LayoutCompleted = Animating;
			}
			mCreditsPosition = 0;
			// Speed is a tenth of the screen height per second, e.g. 108 pixels per second on a
			// 1080-pixel screen.
			mCreditsScrollSpeed = UnityEngine.Screen.height * 0.1f;
			Animating();
		}

		public override void OnChildRemoved(ref bool rUsed)
		{
			rUsed = true;
			ChangeToState(EnteredFromState);
		}
		
		public override void Tick()
		{
			base.Tick();
			mCreditsPosition += UnityEngine.Time.deltaTime * mCreditsScrollSpeed;
			Animating();

			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
				if (CanvasClickArea.IsMouseOver())
				{
					ChangeToState(EnteredFromState);
				}
			}
		}
		
		private void Animating()
		{
			var lMaxVisible = false;
			foreach (var c in mCreditsTexts)
			{
				// Y starts at the screen height when the position is 0 and falls as the position
				// grows.
				c.SetY(UnityEngine.Screen.height - mCreditsPosition + 0.5f);
				// The screen stays open while any text's bottom edge, y plus height, is still
				// above zero.
				lMaxVisible |= c.GetBounds().y + c.GetBounds().height > 0;
			}
			if (!lMaxVisible)
				ChangeToState(EnteredFromState);
		}

		private void ButtonBackOnClick(Button aSct)
		{
			ChangeToState(EnteredFromState);
		}
	}
}
