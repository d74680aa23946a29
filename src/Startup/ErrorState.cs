/*
 * Shows a download-failed screen with Retry and Cancel. Retry removes this state so its parent can
 * react, while Cancel puts the update manager into safe mode and aborts loading. Texts are German
 * for a German system language and English otherwise.
 */
using System;
using App2;
using UnityEngine;

namespace Startup
{
	public class ErrorState : SceneState
	{
		private Texture2D splashTexture;
		private Rect cancelButtonRect;
		private Rect retryButtonRect;
		private Rect messageRect;
		private GUIStyle labelStyle;
		private bool splashMissing;

		public ErrorState()
		{
		}

		public override void ResetSubstate()
		{
			base.ResetSubstate();

			// splashMissing records a failed load, so the texture lookup is tried once rather than
			// on every GUI pass.
			if (!(this.splashMissing || splashTexture != null))
			{
				splashTexture = SplashScreenState.LoadSplashTexture("SplashLoading.png");
				splashMissing = splashTexture == null;
			}

			if (labelStyle == null && App2.AppContext.GetInstance().Skin != null)
			{
				labelStyle = new GUIStyle(App2.AppContext.GetInstance().Skin.FindStyle("Label"))
				{
					alignment = TextAnchor.MiddleCenter,
					normal = {textColor = Color.black}
				};
				// Layout scales with screen height against a 320-pixel base. At 480 pixels
				// fontMult is 1.5, giving 150 by 37.5 buttons on the bottom edge, with Retry
				// ending 15 pixels left of centre and Cancel starting 15 pixels right of it.
				var fontMult = Screen.height / 320f;
				messageRect = new Rect(0f, Screen.height - 50 * fontMult, Screen.width, 25 * fontMult);
				retryButtonRect = new Rect(Screen.width / 2f - 110 * fontMult, Screen.height - 25 * fontMult, 100 * fontMult, 25 * fontMult);
				cancelButtonRect = new Rect(Screen.width / 2f + 10 * fontMult, Screen.height - 25 * fontMult, 100 * fontMult, 25 * fontMult);
			}

			GUI.Label(this.messageRect, this.FailedText(), this.labelStyle);
			if (GUI.Button(this.retryButtonRect, this.RetryText()))
			{
				// LoadWaitState, for one, re-enters itself when an ErrorState child is removed.
				this.RemoveSelf();
			}

			if (GUI.Button(this.cancelButtonRect, this.CancelText()))
			{
				SceneState.GetState<ClientUpdate.UpdateManager>().EnterSafeMode();
				// should happen as defined by loading strategy; this is just an emergency exit!
				App2.AppContext.AbortLoading();
			}
		}

		private string CancelText()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.German:
				{
					return "Abbrechen";
				}
				default:
				{
					return "Cancel";
				}
			}
		}

		private string FailedText()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.German:
				{
					return "Download fehlgeschlagen";
				}
				default:
				{
					return "Download failed";
				}
			}
		}

		private string RetryText()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.German:
				{
					return "Wiederholen";
				}
				default:
				{
					return "Retry";
				}
			}
		}
	}
}
