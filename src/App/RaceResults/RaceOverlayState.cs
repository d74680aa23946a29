/*
 * On activation, makes the StateGameRaceOverlay layout the active substate and wires the resume
 * button, whose click asks RacePauseState to resume the race. SetCanvasVisible lets RacePauseState
 * hide or show the content canvas, for example while the options menu is open.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.RaceResults
{
    public class RaceOverlayState : global::Startup.SceneState
    {
        public Magic.Gui.Unity.Controls.Button ButtonResume;
        public Magic.Gui.Unity.Controls.Canvas CanvasContent;

        public override void OnActivate()
        {
            ChangeActiveSubstate(Magic.Gui.Unity.Reader.GuiReader.A(this, "StateGameRaceOverlay", null) as global::Core.GuiLayout);
            ButtonResume.aQm = HandleButtonResumeClick;
        }

        public void SetCanvasVisible(bool show = true)
        {
            CanvasContent.IsVisible = show;
        }

        void HandleResumeClick()
        {
            TickGuarded<RacePauseState>().ResumeRace();
        }

        private void HandleButtonResumeClick(Button button)
        {
            HandleResumeClick();
        }
    }
}
