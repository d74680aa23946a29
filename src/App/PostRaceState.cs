/*
 * A disqualification screen variant that closes itself after 2 seconds. On a removed child it sets
 * the ref flag to true and runs OnOpened. ShowRaceResults swaps this state for RepairCreditsState.
 */
using App.Hud;
using App.Screens;
using Startup;

namespace App
{	
	public class PostRaceState : DisqualifiedScreen
	{		
		public PostRaceState () : 
			base() {
		}
		
		protected override void OnOpened()
		{
			base.OnOpened();
		}		

		public override void OnActivate()
		{
			// Set before base.OnActivate, so the base activation runs with the 2 second delay
			// already in place.
			autoCloseDelay=2.0f;
			base.OnActivate();
		}
		
		public override void OnEvent(object q, ref bool r)
		{
			base.OnEvent(q, ref r);
			// Shop requests raised as root events are passed on with their Owner.
			if (q is GameShopState.ShopActionContext) {
				GameShopState.ShopActionContext l = q as GameShopState.ShopActionContext;
				this.OpenStateWithRace(l.Owner, false);
			}
		}
		
		public override void OnChildRemoved(ref bool q)
		{
			q = true;
			this.OnOpened();
		}
		
		public void ShowRaceResults()
		{
			ReplaceState(SceneState.aM<RepairCreditsState>());
		}
		
		public void OpenStateWithRace(SceneState q, bool r)
		{
		}
		
	}

}
