/*
 * Gates startup on the player's country. A country code comes either from LocalStorage or from a
 * CountryLookup child, and is checked against the game settings' RestrictedCountries. On success
 * the state moves to NextState or removes itself. While checking, a NetworkTransferState dialog is
 * shown; failures, protocol messages and denials replace its text and buttons. The flags
 * noConnectionToServer and denyAccessToCountry decide what the shared OK/Cancel handler does.
 */
using System;

using UnityEngine;

using Core;

using Startup;

using App2;

using Client;

using App.Configuration;
using ClientUpdate;

namespace App.States
{
	public class CountryCheckState : SceneState
	{
		#region Tags

		/// <summary>
		/// Same storage key as AdOverrideState, so a country stored here is also seen there.
		/// </summary>
		private const string TAG_COUNTRY_BY_IP = "c";

		#endregion
		
		#region Public
		
		/// <summary>
		/// The code CheckCountry tests. It is set from storage in OnActivate and from the lookup
		/// result in SetCountry.
		/// </summary>
		public string CountryCode;
		
		#endregion

        #region Members

		/// <summary>
		/// Target of skip(). When it is null, the state just removes itself.
		/// </summary>
		public SceneState NextState;

		/// <summary>
		/// Set by showConnectionError; makes OK/Cancel take the quit branch in checkCallback.
		/// </summary>
		private bool noConnectionToServer;

		/// <summary>
		/// Set when SetCountry finds the code not allowed; has the same effect on checkCallback as
		/// a connection error.
		/// </summary>
		private bool denyAccessToCountry;

		private NetworkTransferState blockingDialog;

		#endregion

		#region Callback


		public override void OnChildRemoved(ControlNode UpdateTask)
		{
			base.OnChildRemoved(UpdateTask);

			// Only CountryLookup children matter here. Failure is checked before the stopped case,
			// and only a lookup that neither failed nor stopped delivers a country.
			if(UpdateTask as CountryLookup != null)
			{
				CountryLookup checkCountryTask = UpdateTask as CountryLookup; 
				if(checkCountryTask.GetHasFailed())
				{
					showConnectionError();
				}
				else if(checkCountryTask.GetIsStopped())
				{
					// The secondary queue's text is shown as is. ProtocolMismatch substitutes the
					// generic connection-failed text when that text is empty.
					string details = checkCountryTask.GetSecondaryQueue().D();

					ProtocolMismatch(details);

				}

				else
					this.SetCountry(checkCountryTask.Country);
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			// The dialog is set up before the cache check, so SetCountry and the error paths can
			// always update it.
			blockingDialog = this.ak<NetworkTransferState>();

			// OK and Cancel share one handler, which quits after an error or a denial and
			// otherwise shows the connection error with Retry.
			blockingDialog.OkAction = blockingDialog.CancelAction = new System.Action(this.checkCallback);
			blockingDialog.RetryAction = new System.Action(this.retry);
			blockingDialog.SetText(StringTable.Translate("StateCheckCountry.Text"));
			blockingDialog.ShowCancel(true, true, false);

			Startup.LocalStorage prefs = new Startup.LocalStorage();
			this.CountryCode = prefs.C(TAG_COUNTRY_BY_IP);
			// A cached code that passes skips the lookup. A cached code that fails is not final: a
			// fresh lookup runs.
			if(!string.IsNullOrEmpty(this.CountryCode) && CheckCountry())
			{
				skip();
			}
			else
			{
				this.ak<CountryLookup>();
			}
		}

		#endregion

		#region Draw

		public override void ResetSubstate()
		{
			// Debug-only Skip button, drawn at the top centre, half the target width wide and a
			// tenth of the screen high. It bypasses the country check.
			if(global::Core.Logger.A(DebugFlags.aap) || global::Core.Logger.A(DebugFlags.aaZ))
			{
				if(GUI.Button(new Rect(GameRoot.TargetWidth() * 0.25f, 0f, GameRoot.TargetWidth() * 0.5f, Screen.height * 0.1f), "Skip"))
				{
					skip();
				}
			}
		}

		#endregion
		
		#region Public
		
		/// <summary>
		/// Sets the country by IP string which is returned by server 
		/// </summary>
		public void SetCountry(string countryFromIP)
		{
			CountryCode = countryFromIP;
			
			Startup.LocalStorage prefs = new Startup.LocalStorage();
			// The code is stored even when denied. On the next start that cached code fails
			// CheckCountry again, so a new lookup runs.
			prefs.a(TAG_COUNTRY_BY_IP, countryFromIP);
			
			if(CheckCountry())
			{
				skip();
			}
			else
			{
				denyAccessToCountry = true;
				
				blockingDialog.SetText(StringTable.Translate("StateCheckCountry.NotAllowed"));
				// The second argument is false only when Logger.C() equals
				// MagicBuildTarget.iPhone.
				blockingDialog.ShowCancel(false, global::Core.Logger.C()== MagicBuildTarget.iPhone ? false : true, true);
			}
		}
		
		#endregion
		
		#region Protected
		
		private void checkCallback()
		{
			if(noConnectionToServer || denyAccessToCountry)
			{
				global::Core.Logger.M ();
			}
			else
			{
				this.showConnectionError();
			}
		}

		private void retry()
		{
			this.al<CountryCheckState>();
		}
        
		/// <summary>
		/// Returns true when RestrictedCountries is empty or contains CountryCode, and false
		/// otherwise. Entries are split on commas only and compared ordinally, ignoring case,
		/// without trimming. For example, "DE,AT" accepts "at", but "DE, AT" does not accept "AT".
		/// A null CountryCode matches no entry.
		/// </summary>
		private bool CheckCountry()
		{
			XmlGameSettings gameSettings = (XmlGameSettings)global::Startup.SceneState.aM<Ads.AppSettings>().WS;
			if(string.IsNullOrEmpty(gameSettings.RestrictedCountries))
				return true;
			
			string[] restrictedCountries = gameSettings.RestrictedCountries.Split(new char[]{','});
			
			foreach(string restrictedCountry in restrictedCountries)
			{
				if(restrictedCountry.Equals(this.CountryCode, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}


		private void ProtocolMismatch(string msg)
		{
			if(string.IsNullOrEmpty(msg))
				msg = StringTable.Translate("StateNetworkTransfer.Text.ConnectionFailed");

			blockingDialog.SetText(msg);
			blockingDialog.ShowCancel(false, true, true);
		}

		private void showConnectionError()
		{
			noConnectionToServer = true;

			blockingDialog.SetText(StringTable.Translate("StateCheckCountry.Text.ConnectionError"));
			blockingDialog.ShowCancelRetry(false, global::Core.Logger.C()== MagicBuildTarget.iPhone ? false : true, true);
		}
		
		/// <summary>
		/// Can be reached from the debug button or from a late lookup result, so it acts only while
		/// this state is still active.
		/// </summary>
		private void skip()
		{
			if(!this.IsActive())
			{
				return;
			}
			if(this.NextState != null)
			{
				this.ChangeToState(this.NextState);
			}
			else 
			{
				this.RemoveSelf();
			}
		}

		#endregion

	}
}
