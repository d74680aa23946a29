/*
 * Shows the wallet session status through the shared MultiMessageState dialog until the view
 * host's session reaches state aMi. Each Tick polls the host state and reconfigures the dialog: a
 * progress message with a spinner, or an error with a warning and a retry button. When the dialog
 * is closed, the button that was pressed decides whether the host is called again or the screen is
 * removed.
 */
using Magic.Gui.Unity;
using UnityEngine;

namespace App.Screens
{
	public class WalletErrorScreen : global::Startup.SceneState
	{
		private global::H.IViewHost viewHost;

		private global::App.States.MultiMessageState messageState;

		private void RefreshStatus()
		{
			// Comparing through UnityEngine.Object uses Unity's equality, so a destroyed host also
			// counts as null; once OnDeactivate clears it, polling stops.
			if (!((Object)this.viewHost == (Object)null))
			{
				// Re-adds the dialog whenever it is no longer active, so after a retry or cancel
				// it reappears on the next tick.
				if (!((global::Core.ControlNode)this.messageState).IsActive())
				{
					this.AddChild(this.messageState);
				}
				global::H.IViewHost.SessionState state = this.viewHost.aG();
				// Any state other than aMI uses the error text; a state outside the three cases
				// keeps the previous icons and buttons.
				string text = state == global::H.IViewHost.SessionState.aMI ? "StateGameMobileWalletStatus.Progress" : "StateGameMobileWalletStatus.Error";
				switch (state)
				{
				case global::H.IViewHost.SessionState.aMi:
					this.RemoveSelf();
					return;
				case global::H.IViewHost.SessionState.aMI:
					this.messageState.SetTextVisibility(global::App.States.MultiMessageState.TextFlags.Right);
					this.messageState.SetImageVisibility(global::App.States.MultiMessageState.ImageFlags.Spinner);
					this.messageState.SetButtonVisibility(global::App.States.MultiMessageState.ButtonFlags.Back | global::App.States.MultiMessageState.ButtonFlags.CancelRight);
					break;
				case global::H.IViewHost.SessionState.aMJ:
					this.messageState.SetTextVisibility(global::App.States.MultiMessageState.TextFlags.Right);
					this.messageState.SetImageVisibility(global::App.States.MultiMessageState.ImageFlags.Warning);
					this.messageState.SetButtonVisibility(global::App.States.MultiMessageState.ButtonFlags.Retry | global::App.States.MultiMessageState.ButtonFlags.Back);
					break;
				}
				this.messageState.SetText(global::App2.StringTable.Translate(text));
			}
		}

		public override void OnDeactivate()
		{
			this.viewHost = null;
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this.viewHost = global::Startup.SceneState.aM<global::H.IViewHost>();
			this.messageState = global::Startup.SceneState.aM<global::App.States.MultiMessageState>();
			this.messageState.SetMode(global::App.States.MultiMessageState.DialogMode.None);
			this.RefreshStatus();
		}

		public override void Tick()
		{
			base.Tick();
			this.RefreshStatus();
		}

		/// <summary>
		/// ButtonRetry calls aI and ButtonCancelRight calls ag on the host, both leaving the screen
		/// open; any other button, or none, removes the screen.
		/// </summary>
		public override void OnChildRemoved(global::Core.ControlNode node)
		{
			base.OnChildRemoved(node);
			if (node is global::App.States.MultiMessageState)
			{
				global::App.States.MultiMessageState message = node as global::App.States.MultiMessageState;
				if (message.LastPressed == "ButtonRetry")
				{
					this.viewHost.aI();
				}
				else if (message.LastPressed == "ButtonCancelRight")
				{
					this.viewHost.ag();
				}
				else
				{
					this.RemoveSelf();
				}
			}
		}
	}
}
