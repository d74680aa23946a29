/*
 * Shows the help screen and hides ModeMenu's help button while it is active, making the button
 * visible again on deactivation.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using Startup;

namespace App.Gameplay
{
	public class HelpMenu : SceneState
	{
		public override void OnDeactivate()
		{
			GetState<ModeMenu>().SetHelpVisible(true);
			base.OnDeactivate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			ChangeActiveSubstate(GuiReader.Process(this, "StateMenuHelp"));
			GetState<ModeMenu>().SetHelpVisible(false);
		}
	}
}
