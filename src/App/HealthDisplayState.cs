/*
 * Shows a health bar during the race when the edition has in-app billing, and removes itself
 * otherwise. The bar's full width is measured once the layout completes. While the bar is visible,
 * it is refreshed every tick, scaled by current over max health and tinted by how much health is
 * left. Menu bar visibility events hide the bar and later restore the mode saved when it was
 * hidden.
 */
using Client;
using Core;
using Startup;
using Ads;

using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;


namespace App
{
	public class HealthDisplayState : SceneState
	{
		
        public Canvas CanvasHealth;
        public Image ImageFill;
		
        public Label LabelColor0;
        public Label LabelColor10;
        public Label LabelColor100;
		
		/// <summary>
		/// Full width of ImageFill, measured in OnLayoutReady. UpdateFill scales this value, so
		/// before layout completes it is 0.
		/// </summary>
		private float fillWidth;
		private HealthCanvasMode mode;
		/// <summary>
		/// Mode remembered when the menu bar hides, and restored when it shows again.
		/// </summary>
		private HealthCanvasMode savedMode;
		private HealthEconomy economy;
		
        public HealthDisplayState()
		{
		}
		
		public override void OnActivate()
		{
			base.OnActivate();

			AppSettings settings = SceneState.aM<AppSettings>();
			XmlGameEdition l = settings.edition as XmlGameEdition;
			if (l.InAppBilling==false) {
				RemoveSelf();
				return;
			}
			ChangeActiveSubstate((GuiLayout)GuiReader.A(this, "StateGameRaceDisplay", null));
			
			// The next sibling is cast to Control, and OnLayoutReady is attached to its
			// LayoutCompleted callback.
			Control ls = (Control)(object)this.GetNextSibling();
			ls.LayoutCompleted = this.OnLayoutReady;
			economy = SceneState.aM<HealthEconomy>();
			LabelColor0.IsVisible = LabelColor10.IsVisible = LabelColor100.IsVisible = false;
			// mode is set to Visible first so that SetMode(Hidden) does not return early on an
			// equal mode and does hide the canvas.
			mode = HealthCanvasMode.Visible;
			this.SetMode(HealthCanvasMode.Hidden);
		}

		public override void OnEvent(object q, ref bool r)
		{
			base.OnEvent(q, ref r);
			if (q is MenuBarManager.MenuBarVisibility) {
				MenuBarManager.MenuBarVisibility l = q as MenuBarManager.MenuBarVisibility;
				if (l.Visible==false) {
					savedMode = mode;
					this.SetMode(HealthCanvasMode.Hidden);
				} else {
					this.SetMode(savedMode);
				}
			}
		}
		
		public override void Tick()
		{
			base.Tick();
			if (mode==HealthCanvasMode.Visible) {
				UpdateFill();
			}
		}
		
		protected void OnLayoutReady()
		{
			fillWidth = ImageFill.GetBounds().width;
			UpdateFill();
		}
		
		public void SetMode(HealthCanvasMode q)
		{
			// Ignored while inactive and when the mode is unchanged, so only a real change touches
			// the canvas.
			if (this.IsActive()==false) {
				return;
			}
			if (mode==q) {
				return;
			}
			mode = q;
			CanvasHealth.IsVisible = mode==HealthCanvasMode.Visible ? true : false;
		}
		
		/// <summary>
		/// The width is fillWidth times current over max health, so 30 of 120 gives a quarter
		/// width. Below HealthPerCrash the bar takes LabelColor0's colour. Otherwise its colour is
		/// lerped from LabelColor10 to LabelColor100 by that same fraction.
		/// </summary>
		private void UpdateFill()
		{
			int l = economy.CurrentHealth();
			int m = economy.MaxHealth();
			int n = economy.HealthPerCrash();
			float o = (float)l / (float)m;
			Image p = ImageFill as Image;
			p.SetWidth(fillWidth * o);
			if (l<n) {
				p.TintColor = LabelColor0.h();
			} else {
				p.TintColor = UnityEngine.Color.Lerp(LabelColor10.h(), LabelColor100.h(), o);
			}
		}
		
		/// <summary>
		/// Forwards to the parent's OnChildRemoved only when the parent is a SceneState.
		/// </summary>
		public override void OnChildRemoved(ref bool q)
		{
			if (((Core.ControlNode)this).GetParent()!=null && ((Core.ControlNode)this).GetParent() is SceneState) {
				(((Core.ControlNode)this).GetParent() as SceneState).OnChildRemoved(ref q);
			}
		}
		
		public enum HealthCanvasMode
		{
			Visible,
			Hidden,
		}
		
	}
	
}
