 
/*
 * Game root. Initialize prepares the profile, config and offline profile stores, the platform
 * inventory and the economy, then registers the menu catalog. On enable, in-app billing editions
 * add the inventory and economy to the root and chain the country check to economy setup. The
 * country check is added as a child in every edition.
 */
using Core;
using Startup;
using Ads;
using App.Achievements;
using App.Gameplay;
using App.Screens;
using App.States;

namespace App
{
	public class MainGame : Game
	{
		public override void Initialize ()
		{
			SceneState.aM <ProfileStore>().aF();		
			SceneState.aM <UserConfigStore>().aF();
			SceneState.aM <OfflineProfileStore>().aF();
			H.IViewHost inventory = CreateInventory();
			inventory.aE();
			SceneState.aM <HealthEconomy>().ResetEconomy();
			global::K.Ka.A(new MenuCatalog(), new global::j.MenuContext());
		}

		public override void OnResume ()
		{
			base.OnResume();
			// The welcome screen opens on resume whenever the rate dialog reports that it should
			// show.
			if (SceneState.aM <PromptController>().RateDialog.ShouldShowRateDialog()) {
				ak <WelcomeScreen>();
			}
		}
		
		#region MonoBehaviour

		protected override void OnLateEnable ()
		{
			base.OnLateEnable();
			
			// edition
			XmlGameEdition edition = (XmlGameEdition)SceneState.aM <AppSettings>().edition;

			CountryCheckState countryCheck = SceneState.aM <CountryCheckState>();
			if (edition.InAppBilling) {
				// platforms
				IabManager = CreateInventory();
				ControlNode.GetRoot().AddChild(IabManager);
				IabManager.Y();
			
				// coins
				ControlNode.GetRoot().AddChild(SceneState.aM <HealthEconomy>());
				// For billing editions, the country check continues to EconomyInitState.
				countryCheck.NextState = SceneState.aM <EconomyInitState>();
			}
			AddChild(countryCheck);
		}

		#endregion

		/// <summary>
		/// Checks the platform dependency.
		/// </summary>
		protected H.IViewHost CreateInventory ()
		{
			H.IViewHost inventory;
			
			// iOS gets the mobile inventory, and a web player platform reported by Logger.I() gets
			// the service behaviour. Every other platform gets the standalone inventory.
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer) {
				inventory = SceneState.aM <H.MobileInventory>();
				
			} else if (Logger.I() == MagicPlatform.WEBPLAYER) {
				inventory = SceneState.aM <ServiceBehaviour>();
				
			} else {
				inventory = SceneState.aM <H.StandaloneInventory>();
			}
			
			return inventory;
		}

	}
}
