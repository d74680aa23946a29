/*
 * Looks up players by a name pattern through StateNetworkTransfer and leaves the choice in
 * SelectedPlayer. OnActivate queues a FindPlayersRequest and adds the transfer state as a child.
 * When that child is removed, OnChildRemoved filters out excluded names. No result shows an error
 * screen, one result is selected at once, and several show a button list. SelectedPlayer stays
 * null when nothing is picked.
 */
using System.Collections.Generic;
using System.Linq;
using App.States;
using App2;
using Client;
using Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Startup;
namespace App.Gameplay {
	public class StateSearchPlayers : SceneState {
		/***********************/ 
		/*** M E M B E R S *****/ 
		/***********************/ 
		/****************************/
		/*** infos for the player ***/ 
		/****************************/	
		public FindPlayersRequest.PlayerSearchResult 				SelectedPlayer = null;
		/***********************/ 
		/* S E T T I N G S .  **/ 
		/***********************/ 
		public Button				ButtonBack;
		public Canvas				CanvasResult;
		public List<string>			ExcludedPlayerNames = new List<string>();
		public string 				SearchPattern;
		/***********************/ 
		/*** F O R W A R D *****/ 
		/***********************/ 
		public override void OnChildRemoved(ControlNode q) {
			base.OnChildRemoved(q);
			StateNetworkTransfer pNetworkControl = q as StateNetworkTransfer;
			// An aborted transfer skips the filtering and just removes this state with no
			// selection.
			if( null != pNetworkControl && !pNetworkControl.GetIsAborted() ) {
				FindPlayersRequest	pCmd = pNetworkControl.GetChildrenOfType<FindPlayersRequest>();
				if( null != pCmd && !pCmd.E() && null != pCmd.Players ) {
					// Walks backwards so removing a match does not skip the next entry. Names are
					// compared ignoring case in the current culture.
					for( int i = pCmd.Players.Count - 1; i >= 0 ; i-- ) {
					   FindPlayersRequest.PlayerSearchResult cPattern = pCmd.Players[i];
					   string sPlayerHashedIn = ExcludedPlayerNames.Find(sName => sName.Equals(cPattern.PlayerName, System.StringComparison.CurrentCultureIgnoreCase));
					   if( !string.IsNullOrEmpty( sPlayerHashedIn ) )
					      pCmd.Players.Remove(cPattern);
					   }
					if( pCmd.Players.Count == 0 ) {
						PreUpdate<ErrorScreen>().Text.A(StringTable.Translate("StateSearchPlayers.NotFound"));
						return;
					}
					else if( pCmd.Players.Count == 1 ) {
						SelectedPlayer = pCmd.Players[0];
					}
					else {
						ShowResultList(pCmd.Players);
						return;
					}
				}
			}
			RemoveSelf();
		}
		/// <summary>
		/// Clears the pattern and exclusions, so callers must set them again before each
		/// activation.
		/// </summary>
		public override void OnDeactivate() {
			SearchPattern = string.Empty;
			ExcludedPlayerNames.Clear();
			SceneState.TickGuarded<MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
		}
		public override void OnActivate() {
			base.OnActivate();
			SceneState.TickGuarded<MenuBarManager>().ChangeToState(this);
			SelectedPlayer = null;
			KeepActive = true;
			// Patterns shorter than 3 characters are not sent and show an error instead.
			if( !string.IsNullOrEmpty(SearchPattern) && SearchPattern.Length >= 3 ) {
				FindPlayersRequest	q = new FindPlayersRequest(this, SearchPattern);
				SceneState.TickGuarded<StateNetworkTransfer>().AddCommand(q);
				AddChild(SceneState.TickGuarded<StateNetworkTransfer>());
			}
			else
				PreUpdate<ErrorScreen>().Text.A(StringTable.Translate("StateSearchPlayers.TooShortPattern"));
		}
		private void ShowResultList(List<FindPlayersRequest.PlayerSearchResult> q) {
			ChangeActiveSubstate(GuiReader.A(this, "StateSearchPlayers"));
			ButtonBack.aQm = cButton => RemoveSelf();
			// Buttons beyond the result count are hidden, and results beyond the button count get
			// no button.
			List<Button>	r = CanvasResult.GetAllControlsByType<Button>().ToList();
			for( int s = 0; s < r.Count; s++ ) {
				// Copies the index so each click handler keeps its own value.
				int		t = s;
				if( t < q.Count ) {
					r[t].IsVisible = true;
					r[t].A(q[t].PlayerName);
					r[t].aQm = cButton => {
						SelectedPlayer = q[t];
						RemoveSelf(); 
					};
				}
				else
					r[s].IsVisible = false;
			}
		}
	}
}
