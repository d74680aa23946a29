/*
 * Wraps a canvas, exposing its aRf flag as IsVisible, and keeps a coin label and two image
 * sequences in step with the view host fetched at construction. The constructor looks the controls
 * up by id, then fills the label; OnSessionEvent refreshes it for three event types, and Update
 * toggles the sequences.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace App.Screens
{
	public class StatusPanel
	{
		public bool IsVisible
		{
			get { return this.UGUI.aRf; }
			set { this.UGUI.aRf = value; }
		}

		public void OnSessionEvent(object sender)
		{
			if(sender is H.IViewHost.ItemConsumedEvent || sender is H.IViewHost.ProgressChangedEvent || sender is H.IViewHost.WarningChangedEvent ) 
			{
				this.RefreshCoinsLabel();   
			}
		}

		public StatusPanel(Canvas n)
		{
			this.IS = Startup.SceneState.aM<H.IViewHost>();
			this.UGUI = n;

			msgWarningTick = this.UGUI.GetControlById<ImageSequence>("ImageSequenceWarning");
			anims = this.UGUI.GetControlById<ImageSequence>("ImageSequenceProgress");
			
			lblMonedas = this.UGUI.GetControlById<Label>("LabelCoins");
			RefreshCoinsLabel();		
		}

		public void Update(float elapsed)
		{
            H.IViewHost.SessionState mainState;
			
			tMax+=elapsed;
			
			mainState= this.IS.aG();
			
			// While the canvas flag is false the sequences keep their last values.
			if(this.UGUI.aRf && this.IS != null){
				msgWarningTick.aRf= (mainState == H.IViewHost.SessionState.aMJ);
				anims.aRf= (mainState == H.IViewHost.SessionState.aMI);
			}
			
		}		
	
		public void RefreshCoinsLabel()
		{
			int coins;
			
			// When aF() returns null the label keeps its previous text.
			if(this.IS.aF() != null){
				coins=this.IS.aF().A().A("c");
				lblMonedas.A(Startup.SceneState.aM<global::App.HealthEconomy>().FormatCurrency(coins, false));
			}
		}

		private Magic.Gui.Unity.Controls.Canvas UGUI;
		private H.IViewHost IS;
		private ImageSequence anims;
		private ImageSequence msgWarningTick;
		
		private Magic.Gui.Unity.Controls.Label lblMonedas;
		private float tMax;
	}
}
