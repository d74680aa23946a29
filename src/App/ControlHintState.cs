/*
 * Shows the pre-race hint screen. On activation it loads the StateGameRaceControlHint layout and
 * shows a texture for the current control scheme and one for the user's game mode. It fills two
 * star hints for the user's track and sets a mode-specific text with the lap count inserted. Star
 * hints come from XmlGameTrack.GetStarTarget, and a time target is formatted by FormatTargetTime
 * according to the race's game mode.
 */
using Core;
using Startup;
using App.Achievements;
using App.Configuration;
using App.Gameplay;
using App.Hud;

using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;

namespace App
{
	
	public class ControlHintState : SceneState
	{
		
        public Image ImageControls;
        public Image ImageMode;
		public Label LabelStar1;
		public Label LabelStar2;
		public Text Text;
		
        private XmlGameUserConfig userConfig;
		
        public ControlHintState()
		{
		}
		
		public override void OnActivate()
		{
			base.OnActivate();

			ChangeActiveSubstate((GuiLayout)GuiReader.A(this, "StateGameRaceControlHint", null));
			
			RaceManager raceManager = SceneState.aM<RaceManager>();
			UserConfigStore l = SceneState.aM<UserConfigStore>();
			userConfig = l.aE() as XmlGameUserConfig;
			// The scheme image is set only when ResetSubstate() returns something. That result is
			// cast to ControlSchemeSelector, and the Label of its current scheme names the
			// texture, so ControlsA loads Gui/Textures/SchemeControlsA.png.
			if (raceManager.ResetSubstate()!=null) {
				TouchDriveInput m = (raceManager.ResetSubstate() as ControlSchemeSelector).MarkDirty();
				UnityEngine.Texture2D n = ResourceLoader.A(this, "Gui/Textures/Scheme"+m.Label+".png") as UnityEngine.Texture2D;
				ImageControls.A(n);
			}
			string o = userConfig.GameMode.ToString();
			UnityEngine.Texture2D p = ResourceLoader.A(this, "Gui/Textures/LoadingBar"+o+".png") as UnityEngine.Texture2D;
			ImageMode.A(p);
			LabelStar1.A(this.GetStarHint(1));
			LabelStar2.A(this.GetStarHint(2));
			string q = Text.GetFullId()+"."+userConfig.GameMode;
			q = App2.StringTable.Translate(q);
			string u = string.Empty + raceManager.GetWorld().ni.G().GetTotalLaps();
			// The %n% placeholder in the translated text becomes the total lap count, so with 3
			// laps "%n% laps" reads "3 laps".
			q = q.Replace("%n%", u);
			Text.A(q);
		}
		
		/// <summary>
		/// In MINIMODE_TIMEATTACK the target is shown as a distance: the value divided by 1000 to
		/// two decimals, then the translated Meter word, so 12500 gives 12.50. Other modes use
		/// RaceManager.FormatTime.
		/// </summary>
		private string FormatTargetTime(int q)
		{
			string l = string.Empty;
			if (SceneState.aM<RaceManager>().RaceGameMode==Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK) {
				l = ((float)q / 1000f).ToString("0.00");
				l += " " + App2.StringTable.Translate("Meter");
			} else {
				l = RaceManager.FormatTime(q);
			}
			return l;
		}
		
		/// <summary>
		/// A star target outside the three handled cases yields an empty string. The out value n is
		/// used only for REACH_TIME.
		/// </summary>
		private string GetStarHint(int q)
		{
			string l = string.Empty;
			int n;
			XmlGameTrack.StarTarget m = XmlGameTrack.GetStarTarget(userConfig.TrackName, q, out n);
			string str = "StateGameRaceResult.";
			switch (m) {
			case XmlGameTrack.StarTarget.REACH_FINISH:
				l = App2.StringTable.Translate(str+"ReachFinish");
				break;
			case XmlGameTrack.StarTarget.COLLECT_STAR:
				l = App2.StringTable.Translate(str+"CollectStar");
				break;
			case XmlGameTrack.StarTarget.REACH_TIME:
				l = this.FormatTargetTime(n);
				break;
			}
			return l;
		}
		
	}
	
}
