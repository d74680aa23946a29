/*
 * Presents the rate-the-app prompt from the StateGameRateApp layout and registers with the menu
 * bar manager while active. Every button press goes through OnButtonPressed, which records the
 * choice on the rate dialog, may open the store page or a feedback mail, and then removes the
 * screen. Yes and Cancel disable future prompts, No disables them and opens a feedback mail, and
 * Later only postpones.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Screens
{
	public class WelcomeScreen : global::Startup.SceneState
	{
		public Button ButtonCancel;

		public Button ButtonLater;

		public Button ButtonNo;

		public Button ButtonYes;

		public Canvas CanvasContent;

		public override void OnDeactivate()
		{
			// Pairs with the ChangeToState call made in OnActivate.
			global::Startup.SceneState.aM<global::Client.MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.KeepActive = true;
			base.ChangeActiveSubstate((global::Core.GuiLayout)GuiReader.A(this, "StateGameRateApp", null));
			global::Startup.SceneState.aM<global::Client.MenuBarManager>().ChangeToState(this);
			this.ButtonYes.aQm = new global::System.Action<Button>(this.OnYesPressed);
			this.ButtonNo.aQm = new global::System.Action<Button>(this.OnNoPressed);
			this.ButtonLater.aQm = new global::System.Action<Button>(this.OnLaterPressed);
			this.ButtonCancel.aQm = new global::System.Action<Button>(this.OnCancelPressed);
		}

		private void OnButtonPressed(Button button)
		{
			if (button == this.ButtonYes)
			{
				global::Startup.SceneState.aM<global::App.Achievements.PromptController>().RateDialog.DisableRateDialog();
				// The URL template from the string table has %bundleId% replaced by the product
				// identifier and %platform% replaced by the name of the MagicBuildTarget value.
				string text = global::App2.StringTable.Translate("RateAppUrl");
				text = text.Replace("%bundleId%", global::Startup.SceneState.aM<global::App.Configuration.AppConfig>().Ws.ProductIdentifier);
				text = text.Replace("%platform%", global::System.Enum.GetName(typeof(MagicBuildTarget), global::Core.Logger.C()));
				global::Core.Logger.B(LogCat.WEB, "opening url " + text, null);
				Application.OpenURL(text);
			}
			else if (button == this.ButtonNo)
			{
				global::Startup.SceneState.aM<global::App.Achievements.PromptController>().RateDialog.DisableRateDialog();
				this.SendFeedbackMail();
			}
			else if (button == this.ButtonLater)
			{
				global::Startup.SceneState.aM<global::App.Achievements.PromptController>().RateDialog.PostponeRating();
			}
			else if (button == this.ButtonCancel)
			{
				global::Startup.SceneState.aM<global::App.Achievements.PromptController>().RateDialog.DisableRateDialog();
			}
			// Runs for every button, including one not matched above, so the prompt always closes
			// after a press.
			this.RemoveSelf();
		}

		private void SendFeedbackMail()
		{
			string text = global::App2.StringTable.Translate("FeedbackMail");
			string text2 = global::App2.StringTable.Translate("FeedbackSubject");
			// A missing body key yields an empty body rather than a failed lookup.
			string text3 = global::App2.StringTable.TranslateOrDefault("FeedbackBody", string.Empty);
			text3 = text3.Replace("%product%", global::Startup.SceneState.aM<global::App.Configuration.AppConfig>().Ws.ProductIdentifier);
			text3 = text3.Replace("%platform%", global::System.Enum.GetName(typeof(MagicBuildTarget), global::Core.Logger.C()));
			text3 = text3.Replace("%device%", global::Core.DeviceInfo.GetDeviceModel());
			text3 = text3.Replace("%version%", global::Startup.SceneState.aM<global::ClientUpdate.UpdateManager>().CurrentVersion().ToString());
			text3 = WWW.EscapeURL(text3);
			text2 = WWW.EscapeURL(text2);
			// EscapeURL writes spaces as '+', which a mailto link does not read as a space, so
			// each '+' becomes %20. A literal '+' in the text was already escaped as %2B, so only
			// spaces change; for example "Hi there" becomes Hi%20there.
			text3 = text3.Replace("+", "%20");
			text2 = text2.Replace("+", "%20");
			// The address is inserted without escaping, while the subject and body are escaped.
			string text4 = "mailto:" + text + "?subject=" + text2 + "&body=" + text3;
			global::Core.Logger.B(LogCat.DEFAULT, "triggering send mail " + text4, null);
			Application.OpenURL(text4);
		}

		private void OnYesPressed(Button button)
		{
			this.OnButtonPressed(button);
		}

		private void OnNoPressed(Button button)
		{
			this.OnButtonPressed(button);
		}

		private void OnLaterPressed(Button button)
		{
			this.OnButtonPressed(button);
		}

		private void OnCancelPressed(Button button)
		{
			this.OnButtonPressed(button);
		}
	}
}
