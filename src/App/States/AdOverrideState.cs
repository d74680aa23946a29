/*
 * Picks one entry of the edition's ad overrides and passes its original and replacement texture
 * paths to Ads.AdManager.SetTextureReplacement. OnActivate loads the overrides and any remembered
 * country, adds a CountryLookup child when no country is known, then applies once. A finished
 * lookup re-runs ApplyAdOverride. So does a profile change, but only while the country is still
 * unknown. Matching tries the IP country first and falls back to the player's location only when
 * no country is known.
 */
using System;
using UnityEngine;

using Magic.Game.Common.Profile;

using Startup;

using App.Configuration;
using App2;
using ClientUpdate;
using Client;

namespace App.States
{
	public class AdOverrideState: SceneState
	{
		#region Misc

		/// <summary>
		/// Storage key for the looked-up country. CountryCheckState uses the same key, so either
		/// state can reuse a country the other stored.
		/// </summary>
		private const string TAG_COUNTRY_BY_IP = "c";

		#endregion

		#region Members

		private XmlAppAdOverride[] adOverrides;

		private string countryByIP;

		#endregion

		#region Properties

		/// <summary>
		/// Stays false until OnActivate has filled adOverrides. ApplyAdOverride returns early while
		/// it is false, so calls from OnEvent or from outside before activation do nothing instead
		/// of indexing a null array.
		/// </summary>
		private bool adsEnabledInitialized;

		/// <summary>
		/// When true, the country is read from and written to LocalStorage, so a later run can skip
		/// the lookup.
		/// </summary>
		public bool RememberCountry = true;

		#endregion

		#region Callback

		public override void OnChildRemoved(global::Core.ControlNode UpdateTask)
		{
			base.OnChildRemoved(UpdateTask);

			if(UpdateTask is CountryLookup)
			{
				CountryLookup checkCountryTask = UpdateTask as CountryLookup; 
				// An empty result or "--" is ignored, which leaves countryByIP and the current
				// replacement unchanged.
				if(!string.IsNullOrEmpty(checkCountryTask.Country)
					&& checkCountryTask.Country != "--")
				{
					countryByIP = checkCountryTask.Country;

					if(this.RememberCountry)
					{
						Startup.LocalStorage prefs = new Startup.LocalStorage();
						prefs.a(TAG_COUNTRY_BY_IP, this.countryByIP);
					}

					this.ApplyAdOverride();
				}
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			XmlAppEdition _gameEdition = Startup.SceneState.aM<Ads.AppSettings>().edition;
			// With no edition or no overrides there is nothing to apply, so the state removes
			// itself before reading storage or adding a lookup.
			if(_gameEdition == null || _gameEdition.AdOverrides == null || _gameEdition.AdOverrides.Length <= 0)
			{
				this.RemoveSelf();
				return;
			}
			
			adOverrides = _gameEdition.AdOverrides;

			if(this.RememberCountry)
			{
				Startup.LocalStorage prefs = new Startup.LocalStorage();
				countryByIP = prefs.C(TAG_COUNTRY_BY_IP);
			}

			// The lookup's result arrives in OnChildRemoved. Until then ApplyAdOverride below uses
			// the location fallback.
			if(string.IsNullOrEmpty(this.countryByIP))
				this.AddChild(Startup.SceneState.aM<CountryLookup>());

			// Must be set before ApplyAdOverride, which returns early otherwise.
			adsEnabledInitialized = true;
			this.ApplyAdOverride();
		}

		public override void OnEvent(object sender, ref bool isNew)
		{
			if(sender is ProfileStore.ProfileChangedMessage)
			{
				// Only the location fallback depends on the profile, so once a country is known a
				// profile change cannot alter the choice.
				if(string.IsNullOrEmpty(this.countryByIP))
					this.ApplyAdOverride();
			}
		}

		#endregion

		#region Methods

		public void ApplyAdOverride()
		{
			if(!this.adsEnabledInitialized)
				return;

			int adOverrideIdx = this.getIndexFromAdOverride ();

			// A result of -1 clears any replacement by passing two nulls.
			if (adOverrideIdx >= 0 ) {

				Ads.AdManager.SetTextureReplacement(this.adOverrides[adOverrideIdx].PathOriginal,this.adOverrides[adOverrideIdx].PathOverride);

			} else {
				
				global::Core.Logger.B(LogCat.DIGA, "Ad Override: no", null);

				Ads.AdManager.SetTextureReplacement(null, null);
			}
		}

		
		/// <summary>
		/// Returns the first matching index, or -1. A known country is decisive: if no override
		/// lists it, the result is -1 even when an entry matches the player's location. For
		/// example, countryByIP "de" matches CountryFromIp "DE", because the comparison ignores
		/// case.
		/// </summary>
		private int getIndexFromAdOverride()
		{
			// 1. by the country of the IP address
			if(!string.IsNullOrEmpty(this.countryByIP))
			{
				for (int i = 0; i < this.adOverrides.Length; i++)
				{
					if(this.countryByIP.Equals(this.adOverrides[i].CountryFromIp, StringComparison.CurrentCultureIgnoreCase))
					{
						global::Core.Logger.B(LogCat.DIGA, "Ad Override: 1", null);

						Ads.AdManager.SetTextureReplacement(this.adOverrides[i].PathOriginal,this.adOverrides[i].PathOverride);

						return i;
					}
				}
				return -1;
			}
				

			// 2. fallback: by the player's location
			int locationId = global::Startup.SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Location;
			for(int i = 0; i < this.adOverrides.Length; i++)
			{
				if(locationId == this.adOverrides[i].LocationId)
				{
					global::Core.Logger.B(LogCat.DIGA, "Ad Override: 2", null);
					return i;
				}
			}
			return -1;
			#endregion
		}
	}


}
