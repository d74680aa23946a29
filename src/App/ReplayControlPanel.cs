/*
 * On-screen slower and faster buttons for replays. The constructor finds the Input and Replay
 * scene objects, wraps the Replay children named Slower and Faster as HudButtons, and registers
 * them. OnTick lays the buttons out and copies their rectangles into the ReplaySpeedControl's
 * touch buttons. Update activates them once and changes their look whenever the control reports a
 * change in press state.
 */
using UnityEngine;
using App.Achievements;

namespace App
{		
	public class ReplayControlPanel : HudLayer
	{
		
        protected ReplaySpeedControl replayControl;
        private bool fasterPressed;
        protected HudButton fasterButton;
        protected GameObject inputPanel;
        protected HudButton slowerButton;
        private bool slowerPressed;
        protected GameObject replayPanel;
        private float elapsed;
        private bool initialized;
        public ReplayControlPanel(ReplaySpeedControl l)
		{
			replayControl = l;
			// GameObject.Find matches only active objects by name. A missing Replay object makes
			// the child loop below throw.
			inputPanel = GameObject.Find("Input");
			Core.Logger.A(inputPanel,true);
			replayPanel = GameObject.Find("Replay");
			for (int m=0; m<replayPanel.transform.childCount; m++) {
				GameObject n = replayPanel.transform.GetChild(m).gameObject;
				if (n.name=="Slower") {
					slowerButton = new HudButton(n);
				} else if (n.name=="Faster") {
					fasterButton = new HudButton(n);
				} 
			}
			// If a named child is missing, its field stays null but is still added, and Update
			// then returns false on every call.
			buttons.Add(slowerButton);
			buttons.Add(fasterButton);
			Core.Logger.A(inputPanel,false);
			inputPanel.SetActive(true);
			replayPanel.SetActive(true);
        }
        
		public override void SetVisible(bool l = true)
		{
			// Returns early when no Input object was found.
			if (inputPanel==null) {
				return;
			}
			if (!l) {
				Core.Logger.A(inputPanel, false);
			} else {
				Core.Logger.A(inputPanel, false);
				Core.Logger.A(replayPanel, true);
				slowerButton.background.SetActive(Core.Logger.F());
				fasterButton.background.SetActive(Core.Logger.F());
			}
			inputPanel.SetActive(true);
			replayPanel.SetActive(true);
		}
		
		public override void OnTick (float l, float m)
		{
			base.OnTick(l, m);
			fasterButton.Layout(l, m);
			slowerButton.Layout(l, m);
			// Copying the rectangles lets ReplaySpeedControl hit-test touches and clicks against
			// where the buttons are drawn.
			replayControl.fasterButton.Bounds = fasterButton.screenRect;
			replayControl.slowerButton.Bounds = slowerButton.screenRect;
		}
		
		public override bool Update ()
		{
			if (!base.Update ()) {
				return false;
			}
			if (fasterButton==null || slowerButton==null) {
				return false;
			}
			if (!initialized) {
				slowerButton.SetActive(true);
				fasterButton.SetActive(true);
				initialized = true;
			}
			elapsed += frameDelta;
			// The alpha changes only when the pressed state changes: full alpha on press, and
			// GetActive on release.
			if (replayControl.slowerButton.IsPressed()!=slowerPressed) {
				slowerPressed = replayControl.slowerButton.IsPressed();
				if (slowerPressed) {
					slowerButton.SetButtonAlpha(1f);
				} else {
					slowerButton.GetActive();
				}
			}
			if (replayControl.fasterButton.IsPressed()!=fasterPressed) {
				fasterPressed = replayControl.fasterButton.IsPressed();
				if (fasterPressed) {
					fasterButton.SetButtonAlpha(1f);
				} else {
					fasterButton.GetActive();
				}
			}
			return true;
		}
		
	}
}
