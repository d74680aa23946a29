/*
 * Runs the update check at startup. OnActivate ends the state at once when GsEnableUpdateManager
 * is off. Otherwise OnActivate and each Tick poll the UpdateManager until its GetPreviousSibling()
 * is true; GetParent() then decides the path. When GetParent() is true, SetOnlineMode's result
 * either ends the state or shows networkTransferDlg with a Retry action. When it is false,
 * ResetDownload runs once, and a second false shows a retry dialog. IsUpdateSkipped tells callers
 * whether the check ended without anything left to do.
 */
using System;

using UnityEngine;

using Core;

using Startup;

using App2;

using Client;

using ClientUpdate;
using App.Configuration;

using Magic.Gui.Unity.Reader;

namespace App.States
{
	public class VersionCheckState: SceneState
	{
		#region Public & Internal

		/// <summary>
		/// True after SUCCESS or when the update manager is disabled; false when the dialog is
		/// closed, after a required bundle update, or after the version history retry path.
		/// </summary>
		public bool IsUpdateSkipped;

		#endregion
		
		#region Member

		/// <summary>
		/// Limits ResetDownload to once per activation; cleared again in OnActivate.
		/// </summary>
		private bool reGetVersionHistory;

		NetworkTransferState networkTransferDlg;

		UpdateManager updateManager;

		#endregion

		#region Callback

		/// <summary>
		/// Any child removal ends the state, including networkTransferDlg, which
		/// OnChildRemoved(Action) adds as a child.
		/// </summary>
		public override void OnChildRemoved(ControlNode updateTask)
		{
			base.OnChildRemoved(updateTask);
			
			RemoveSelf();
		}

		public override void OnDeactivate()
		{
			SceneState.aM<MenuBarManager>().RequestStateChange(this);

			Timers.A();

			base.OnDeactivate ();
		}

		public override void OnActivate()
		{
			base.OnActivate();

			networkTransferDlg = SceneState.aM<NetworkTransferState>();
			this.reGetVersionHistory = false;

			if( !global::Core.Logger.g().GsEnableUpdateManager)
			{
				IsUpdateSkipped = true;

				this.RemoveSelf();
				return;
			}

			// Propagation stays disabled while checking; OnChildRemoved(Action) turns it back off
			// once the dialog is shown.
			this.SetPropagatesDisable( true);
			IsUpdateSkipped = false;

			this.updateManager = SceneState.aM<UpdateManager>();
			// Polling starts immediately, while showNetworkTransferDlg is only handed to Timers.A
			// with 0.5. If SUCCESS removes the state first, OnChildRemoved(Action) returns early
			// because the state is inactive.
			Timers.A(new System.Action(this.showNetworkTransferDlg), 0.5);

			pollUpdateManager();
		}

		public override void Tick()
		{
			base.Tick();

			pollUpdateManager();
		}
		
		#endregion

		#region Public

		/// <summary>
		/// Shows networkTransferDlg under this state. OK and Cancel both close it and end the
		/// state; Retry runs cb, and a Retry button is offered only when cb is non-null. Does
		/// nothing when this state is inactive.
		/// </summary>
		public void OnChildRemoved(System.Action cb = null)
		{
			Timers.A();

			if(!this.IsActive())
			{
				return;
			} 
			
			if(!this.networkTransferDlg.IsActive())
			{
				this.AddChild( this.networkTransferDlg);
			}
			
			this.networkTransferDlg.OkAction = new System.Action(this.networkTransferDlg_Close);
			this.networkTransferDlg.CancelAction = new System.Action(this.networkTransferDlg_Close);
			this.networkTransferDlg.RetryAction = cb;

			// The StateNetworkTransfer layout is loaded as the active substate only when nothing
			// follows this state yet.
			if(this.GetNextSibling() == null)
			{
				this.ChangeActiveSubstate((GuiLayout)GuiReader.A( this, "StateNetworkTransfer", null));
				global::Core.Logger.A( this.GetNextSibling() != null);
			}

			SceneState.aM<MenuBarManager>().ChangeToState( this);

			if(cb != null)
			{
				this.networkTransferDlg.ShowCancelRetry(false, true, false);
			}
			else 
			{
				this.networkTransferDlg.ShowCancel(false, true, false);
			}
			
			if(this.GetNextSibling() != null)
			{
				this.GetNextSibling().a();
			}

			this.SetPropagatesDisable( false);
		}

		#endregion
		
		#region Protected

		private void networkTransferDlg_Close()
		{
			// Closing the dialog counts as not skipped, so callers see the check as unresolved.
			this.IsUpdateSkipped = false;

			this.RemoveSelf();
		}

		private void checkVersionResult(UpdateManager.SetOnlineModeResult result)
		{
			// Only a required bundle update is acted on here. On MOBILE, the translated
			// "UpdateUrl" template gets %bundleId% and %platform% substituted, and the result is
			// opened. Other platforms only log. In every case the state then ends with
			// IsUpdateSkipped false.
			if( result == UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED)
			{
				switch( global::Core.Logger.I())
				{
				case MagicPlatform.MOBILE:
					// update via Android market / Apple iTunes
					{
						string url = "UpdateUrl"; 
						string storeAction = StringTable.Translate(url);
						storeAction = storeAction.Replace("%bundleId%", SceneState.aM<AppConfig>().Ws.ProductIdentifier);
						storeAction = storeAction.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), global::Core.Logger.C()));
						global::Core.Logger.B(LogCat.WEB, "opening url " + url + " = " + storeAction, null);
						Application.OpenURL(storeAction);
					}
					
					break;
					
				case MagicPlatform.WEBPLAYER:
					global::Core.Logger.a("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
					break;
					
				default: // DESKTOP
					global::Core.Logger.a("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
					break;
				}
				
				this.IsUpdateSkipped = false;
				this.RemoveSelf();
			}
			else if(result == UpdateManager.SetOnlineModeResult.RESTART_REQUIRED)
			{
				// A required restart calls AppContext.Y() and leaves this state in place.
				App2.AppContext.Y();
			}
		}

		/// <summary>
		/// Retry after the version history failure calls al&lt;VersionCheckState&gt;(), then shows
		/// the dialog again without a Retry action.
		/// </summary>
		private void networkTransferDlg_Retry()
		{
			this.al<VersionCheckState>();
			this.OnChildRemoved((System.Action)null);
		}

		private void pollUpdateManager()
		{
			if(this.updateManager == null)
				return;
			
			if(!this.updateManager.GetPreviousSibling())
				return;
			
			if(this.updateManager.GetParent())
			{
				UpdateManager.SetOnlineModeResult result = this.updateManager.SetOnlineMode();
				switch(result)
				{
				case UpdateManager.SetOnlineModeResult.SUCCESS:
					this.IsUpdateSkipped = true;
					this.RemoveSelf();
					break;
					
				case UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED:
					{
						// Retry re-evaluates the captured result through checkVersionResult. The
						// text key ends in the build target name on mobile and in the platform
						// name elsewhere.
						this.OnChildRemoved(new System.Action(() => this.checkVersionResult(result)));
						
						string platform = global::Core.Logger.I() == MagicPlatform.MOBILE ? global::Core.Logger.C().ToString() : global::Core.Logger.I().ToString();
						
						this.networkTransferDlg.SetText(StringTable.Translate("StateCheckVersion.MAINBUNDLEUPDATE_REQUIRED."+platform));
					}
					
					break;
					
				case UpdateManager.SetOnlineModeResult.RESTART_REQUIRED:
					this.OnChildRemoved(new System.Action(() => this.checkVersionResult(result)));
					this.networkTransferDlg.SetText(StringTable.Translate("StateCheckVersion.RESTART_REQUIRED." + global::Core.Logger.I()));
					break;
					
				default:					
					global::Core.Logger.A("StateCheckVersion: UpdateManager.SetOnlineMode error");
					break;
				}
				// Clearing the manager stops all further polling, even after the default case,
				// where the state stays active.
				this.updateManager = null;
			}
			else if(!this.reGetVersionHistory)
			{
				// The first time GetParent() is false, the download is reset and polling continues
				// on later ticks.
				this.updateManager.ResetDownload();
				this.reGetVersionHistory = true;
			}
			else
			{
				// A second time means giving up: polling stops and the dialog offers a retry.
				this.updateManager = null;
				this.IsUpdateSkipped = false;

				this.OnChildRemoved(new System.Action(this.networkTransferDlg_Retry));
				

				this.networkTransferDlg.SetText(StringTable.Translate("StateCheckVersion.NotLatestVersionHistory"));
			}
		}

		private void showNetworkTransferDlg()
		{
			this.OnChildRemoved((System.Action)null);
		}

		#endregion
	}



}
