/*
 * Asks for exit confirmation through a ConfirmScreen sub-state. Confirming exits through
 * Logger.DoExit, and declining removes this state.
 */
using Core;
using Startup;
using App.States;
using App2;
using Magic.Gui.Unity.Reader;

namespace App.Gameplay
{
	public class ExitMenu : SceneState
	{
		public override void OnActivate()
		{
			base.OnActivate();
			var confirmScreen = ActivateSubState<ConfirmScreen>();
			confirmScreen.Text.SetText(StringTable.Translate("StateMenuExit.Text"));
		}

		public override void OnChildRemoved(ControlNode aMessage)
		{
			base.OnChildRemoved(aMessage);
			if (aMessage is ConfirmScreen)
			{
				var lHo = aMessage as ConfirmScreen;
				if (lHo.IsConfirmed())
				{
					Logger.DoExit();
				}
				else
				{
					RemoveSelf();
				}
			}
		}
	}
}
