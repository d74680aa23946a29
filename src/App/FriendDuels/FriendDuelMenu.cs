/*
 * Runs the friend-duel menu. It asks the server for friend challenges and group lists, builds a
 * scrolling list of per-friend rows and collapsible group panels by cloning hidden template
 * canvases, and starts a duel or a stored replay by setting up the race manager. Requests are
 * queued on the StateNetworkTransfer obtained through TickGuarded and sent with PreUpdate. Their
 * results are read back in OnChildRemoved, which stores groups and challenges, may send a second
 * batch flagged by awaitingChallengeResults, and then rebuilds the rows. friendChallenges,
 * friendStats, groupMembers, selectedFriend, selectedChallenge and currentDuel carry state between
 * the request, the response and the race.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;

namespace App.FriendDuels
{
	/// <summary>
	/// Scene state behind the friend-duel screen. Child states (group editor, player search, watch
	/// menu, network transfer) report back through OnChildRemoved, which is the only place server
	/// results are applied.
	/// </summary>
	public class FriendDuelMenu : global::Startup.SceneState
	{
		/// <summary>
		/// Alpha given to the watch icon's tint when a friend has at least one stored replay;
		/// WatchAlphaDisabled is used when the watch canvas is disabled.
		/// </summary>
		private const float WatchAlphaEnabled=1f;
		private const float WatchAlphaDisabled=0.5f;
		public Magic.Gui.Unity.Controls.Button ButtonStart;
		public Magic.Gui.Unity.Controls.Canvas CanvasGroupMember;
		public Magic.Gui.Unity.Controls.Canvas CanvasGroupSwipe;
		public Magic.Gui.Unity.Controls.Canvas CanvasContent;
		public Magic.Gui.Unity.Controls.Canvas CanvasGroupTitle;
		public Magic.Gui.Unity.Controls.Canvas CanvasLine;
		public Magic.Gui.Unity.Controls.Canvas CanvasSwipe;
		/// <summary>
		/// Decremented each time a challenge is accepted, found already accepted, or declined from
		/// a removed row, and always clamped at zero by Math.Max.
		/// </summary>
		public int PendingChallengeCount;
		public Magic.Gui.Unity.Controls.TextInput TextInputName;
		private XmlGameUserConfig gameUserConfig;
		/// <summary>
		/// Keyed by the friend's name as taken from alS or als in UpdateAppFriends; each list holds
		/// every non-ignored HR shared with that friend. It is rebuilt from scratch on each Hq
		/// result.
		/// </summary>
		private Dictionary<string,List<global::H.Hq.HR>> friendChallenges;
		/// <summary>
		/// Friends that have no entry in friendChallenges. Filled from successful Hp results, or
		/// from a challenge list that has become empty, and shown with a plain challenge button.
		/// </summary>
		private Dictionary<string,global::H.Hp.HQ> friendStats = new Dictionary<string, global::H.Hp.HQ>();
		private global::H.DuelStatus currentDuel;
		/// <summary>
		/// Created once in UpdateList with FB, WEB and PRIVATE all open, and never reset, so open
		/// or closed choices survive reloads. PopulateGroups indexes it directly, so every group
		/// type it meets must be a key here.
		/// </summary>
		private Dictionary<global::Client.gp.GroupType,bool> groupOpenStates;
		private List<Magic.Gui.Unity.Controls.Canvas> groupCanvases = new List<Magic.Gui.Unity.Controls.Canvas>();
		private global::i.CanvasScroller groupScroller;
		private Dictionary<global::Client.gp.GroupType,List<global::Client.gp.gQ>> groupMembers;
		/// <summary>
		/// Set when OnChildRemoved sends the follow-up HP/Hp batch, so that the next transfer
		/// result is read as replays and stats instead of as a fresh list.
		/// </summary>
		private bool awaitingChallengeResults;
		/// <summary>
		/// Set by InitiateGame and read again in OnLateEnable when EF is set, to pick between
		/// replaying and resuming a challenge.
		/// </summary>
		private bool isWatching;
		private List<Magic.Gui.Unity.Controls.Canvas> lineCanvases = new List<Magic.Gui.Unity.Controls.Canvas>();
		/// <summary>
		/// Friend the current action is about; keys friendChallenges, matches replay OpponentNick
		/// and builds the "CanvasLine" id used by OnLineFind.
		/// </summary>
		private string selectedFriend;
		private string ownNick;
		private XmlGameOfflineProfile offlineProfile;
		/// <summary>
		/// Row pitch used by RecalculateLinesY. Zero means it is not measured yet, and
		/// RefreshLayout fills it once from the template canvas.
		/// </summary>
		protected float MemberRowHeight;
		protected float LineRowHeight;
		/// <summary>
		/// Challenge whose acceptance was last requested by OnLookupFriend; the HK branch of
		/// OnChildRemoved copies server fields into it or drops it.
		/// </summary>
		private global::H.Hq.HR selectedChallenge;
		private global::i.CanvasScroller lineScroller;
		/// <summary>
		/// Dispatches on the type of the removed child state. Each branch reads that state's
		/// outcome and updates the lists, the rows or the race setup.
		/// </summary>
		public override void OnChildRemoved(global::Core.ControlNode message)
		{
			base.OnChildRemoved(message);
			// Returning from the group editor: that group's members are replaced with the editor's
			// list, the content hidden in ProcessEditClicked is shown again, and the groups are
			// rebuilt and re-laid out.
			if (message is StateEditGroup)
			{
				StateEditGroup groupMessage=message as StateEditGroup;
				this.groupMembers[groupMessage.GroupKind]=groupMessage.GetGroupMembers();
				this.CanvasContent.IsVisible=true;
				this.PopulateGroups();
				this.RefreshLayout();
			}
			else if (message is global::App.Gameplay.StateSearchPlayers)
			{
				global::App.Gameplay.StateSearchPlayers searchMessage=message as global::App.Gameplay.StateSearchPlayers;
				if (searchMessage.SelectedPlayer != null)
				{
					this.OnChallengeLookupReceived(searchMessage.SelectedPlayer.PlayerName);
				}
			}
			else if (message is FriendDuelWatchMenu)
			{
				Magic.Gui.Unity.Controls.Canvas line;
				Magic.Gui.Unity.Controls.Canvas canvasWatch;
				Magic.Gui.Unity.Controls.Label labelWatch;
				Magic.Gui.Unity.Controls.Button buttonWatch;
				int replayCount;
				FriendDuelWatchMenu pFriendWatch=message as FriendDuelWatchMenu;
				if (pFriendWatch.SelectedReplay != null)
				{
					this.ProcessReplaySelected(pFriendWatch.SelectedReplay,pFriendWatch.SelectedReplay.OpponentNick);
				}
				else
				{
					// Row ids are "CanvasLine" plus the lowercased name, so the friend name is
					// lowercased here to match.
					line=this.lineCanvases.Find(delegate(Magic.Gui.Unity.Controls.Canvas r) { return r.GetId().Equals("CanvasLine"+pFriendWatch.FriendName.ToLower()); });
					if (line != null)
					{
						canvasWatch=line.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasWatch");
						labelWatch=canvasWatch.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelValue");
						buttonWatch=canvasWatch.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonWatch");
						// Counted case-insensitively here, while CreateLines and LoadLine count
						// with exact Equals; the button is enabled only when the count is above
						// zero.
						replayCount=this.offlineProfile.DuelReplays.FindAll(delegate(global::App.RaceResults.DuelReplay o) { return o.OpponentNick.Equals(pFriendWatch.FriendName,StringComparison.CurrentCultureIgnoreCase); }).Count;
						labelWatch.A("("+replayCount+")");
						buttonWatch.SetEnabledSelf(replayCount>0);
					}
				}
			}
			else if (message is global::App.Gameplay.StateNetworkTransfer)
			{
				global::App.Gameplay.StateNetworkTransfer serverRequestMessage=message as global::App.Gameplay.StateNetworkTransfer;
				if (serverRequestMessage!=null)
				{
					// Every gp result in the transfer is stored as a group unless the transfer was
					// aborted.
					List<global::Client.gp> l=serverRequestMessage.AddSingletonChild<global::Client.gp>();
					if (!serverRequestMessage.GetIsAborted())
					{
						foreach (global::Client.gp response in l)
						{
							this.StoreGroup(response);
						}
					}
					// A Hq result means the challenge list was reloaded (UpdateList queues one
					// Hq). The challenges are stored, then HP requests for the player's own
					// challenges with alA set and Hp requests for nicks without challenges are
					// sent as one batch.
					global::H.Hq responseGroupList=serverRequestMessage.GetChildrenOfType<global::H.Hq>();
					if (!serverRequestMessage.GetIsAborted() && responseGroupList!=null)
					{
						this.UpdateAppFriends(responseGroupList.alr);
						List<global::i.GhostData> invitations=this.CreateOutgoingInvitations();
						List<global::i.GhostData> invitations2=this.CreateIncomingInvitations();
						invitations.AddRange(invitations2);
						// When there is a follow-up batch the rows are not built now; the method
						// returns and the rows are built once that batch comes back and the
						// awaitingChallengeResults branch runs.
						if (invitations.Count>0)
						{
							this.awaitingChallengeResults=true;
							foreach (global::i.GhostData request in invitations)
							{
								global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(request);
							}
							global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().IsErrorShown=true;
							this.PreUpdate<global::App.Gameplay.StateNetworkTransfer>();
							return;
						}
						// No follow-up needed, so the rows and groups are built right away from
						// the data already stored.
						this.UpdateLinesPosition();
					}
					// Second pass of a reload. The flag is cleared first, so a later unrelated
					// transfer is not read as this batch.
					if (this.awaitingChallengeResults)
					{
						this.awaitingChallengeResults=false;
						List<global::H.HP> responseReplays=serverRequestMessage.AddSingletonChild<global::H.HP>();
						foreach (global::H.HP m in responseReplays)
						{
							// Results with E() true are skipped, as are those whose aln already
							// matches a stored replay's DuelId, so repeated reloads do not
							// duplicate replays.
							if (m!=null && !m.E() && this.offlineProfile.DuelReplays.Find(delegate(global::App.RaceResults.DuelReplay c) { return c.DuelId.Equals(m.aln); })==null)
							{
								this.CreateReplay(m);
							}
						}
						// The offline profile is saved whenever any HP result came back, even if
						// every one was skipped above.
						if (responseReplays.Count>0)
						{
							global::Startup.SceneState.TickGuarded<global::App.States.OfflineProfileStore>().SaveConfig();
						}
						List<global::H.Hp> responseModel=serverRequestMessage.AddSingletonChild<global::H.Hp>();
						foreach (global::H.Hp r2 in responseModel)
						{
							// A failed Hp drops its nick (alP) from DuelNicks, compared
							// case-insensitively; a successful one becomes a friendStats row keyed
							// by alo.alq.ajP.
							if (r2.E())
							{
								string failedNick=r2.alP;
								if (!string.IsNullOrEmpty(failedNick))
								{
									this.offlineProfile.DuelNicks.RemoveAll(delegate(string n) { return n.ToLower().Equals(failedNick.ToLower()); });
								}
							}
							else
							{
								this.friendStats.Add(r2.alo.alq.ajP,r2.alo);
							}
						}
						this.UpdateLinesPosition();
					}
					// A successful HM starts a new duel. Its DuelStatus gets a fresh alR built
					// from the local player's nickname, the edition name, location and ajR 0, and
					// alq, alQ and alp come from the Hp result sent alongside it, when that result
					// succeeded.
					global::H.HM responseChallenge=serverRequestMessage.GetChildrenOfType<global::H.HM>();
					if (responseChallenge!=null && !responseChallenge.E())
					{
						this.currentDuel=responseChallenge.alb;
						XmlGameEdition edition=(XmlGameEdition)(object)global::Startup.SceneState.TickGuarded<global::Ads.AppSettings>().edition;
						global::Client.QualifyingEntry.RaceSetupInfo setup=new global::Client.QualifyingEntry.RaceSetupInfo();
						setup.ajP=global::Startup.SceneState.TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().Player.Nickname;
						setup.ajN=edition.ToString();
						setup.ajo=global::Startup.SceneState.TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().Player.Location;
						setup.ajR=0;
						this.currentDuel.alR=setup;
						global::H.Hp responseStats=serverRequestMessage.GetChildrenOfType<global::H.Hp>();
						if (responseStats!=null && !responseStats.E())
						{
							this.currentDuel.alq=responseStats.alo.alq;
							this.currentDuel.alQ=responseStats.alo.alQ;
							this.currentDuel.alp=responseStats.alo.alp;
						}
						// The opponent's nick is added to DuelNicks if OnLoginCompare finds no
						// match, so CreateIncomingInvitations will ask for it on the next reload.
						string nick=this.offlineProfile.DuelNicks.Find(new global::System.Predicate<string>(this.OnLoginCompare));
						if (string.IsNullOrEmpty(nick))
						{
							this.offlineProfile.DuelNicks.Add(this.currentDuel.alq.ajP);
						}
						this.selectedFriend=this.currentDuel.alq.ajP;
						this.InitiateGame(false);
					}
					else if (responseChallenge!=null && responseChallenge.a()==global::i.GhostData.ErrorCodes.ERROR_DUEL_MAX_CHALLENGES)
					{
						string nickKey=responseChallenge.alC.ToLower();
						if (this.friendChallenges!=null && this.friendChallenges.Any(delegate(KeyValuePair<string,List<global::H.Hq.HR>> p) { return p.Key.ToLower().Equals(nickKey); }))
						{
							this.UpdateLinesPosition();
						}
						else if (this.friendStats!=null && this.friendStats.Any(delegate(KeyValuePair<string,global::H.Hp.HQ> p) { return p.Key.ToLower().Equals(nickKey); }))
						{
							this.UpdateLinesPosition();
						}
						else
						{
							this.UpdateList();
						}
						return;
					}
					// An HK with aLR set confirms the accepted challenge. Its server fields are
					// copied onto selectedChallenge, and alq.ajR is taken from the nullable aLt
					// through .Value, before the race starts.
					global::H.HK responseChallengeStart=serverRequestMessage.GetChildrenOfType<global::H.HK>();
					if (responseChallengeStart!=null && !responseChallengeStart.E() && responseChallengeStart.aLR)
					{
						this.currentDuel=this.selectedChallenge;
						this.currentDuel.aLW=responseChallengeStart.aLr;
						this.currentDuel.aLw=responseChallengeStart.aLS;
						this.currentDuel.aLx=responseChallengeStart.aLT;
						this.currentDuel.aLv=responseChallengeStart.aLs;
						this.currentDuel.alR=responseChallengeStart.aLU;
						this.currentDuel.alq=responseChallengeStart.aLu;
						this.currentDuel.alq.ajR=responseChallengeStart.aLt.Value;
						this.PendingChallengeCount=Math.Max(0,this.PendingChallengeCount-1);
						this.InitiateGame(false);
					}
					else if (responseChallengeStart!=null && responseChallengeStart.a()==global::i.GhostData.ErrorCodes.ERROR_DUEL_MULTIPLE_ACCEPT)
					{
						this.friendChallenges[this.selectedFriend].Remove(this.selectedChallenge);
						this.PendingChallengeCount=Math.Max(0,this.PendingChallengeCount-1);
						this.offlineProfile.IgnoredFriendDuels.Add(this.selectedChallenge.aLY);
						// With no challenges left the friend moves to friendStats, keeping alQ and
						// alp, and every row is rebuilt; otherwise only this friend's row is
						// reloaded.
						if (this.friendChallenges[this.selectedFriend].Count==0)
						{
							this.friendChallenges.Remove(this.selectedFriend);
							global::H.Hp.HQ friend=new global::H.Hp.HQ();
							friend.alQ=this.selectedChallenge.alQ;
							friend.alp=this.selectedChallenge.alp;
							this.friendStats.Add(this.selectedFriend,friend);
							this.RefreshLines();
						}
						else
						{
							Magic.Gui.Unity.Controls.Canvas line=this.lineCanvases.Find(new global::System.Predicate<Magic.Gui.Unity.Controls.Canvas>(this.OnLineFind));
							if (line!=null)
							{
								this.LoadLine(line,this.selectedFriend);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Stores the typed nick in the user config and saves both the user config and the offline
		/// profile before the base deactivation runs.
		/// </summary>
		public override void OnDeactivate()
		{
			this.gameUserConfig.FriendDuelNick=((Magic.Gui.Unity.Controls.TextControl)this.TextInputName).G();
			global::Startup.SceneState.TickGuarded<global::App.Gameplay.UserConfigStore>().SaveConfig();
			global::Startup.SceneState.TickGuarded<global::App.States.OfflineProfileStore>().SaveConfig();
			base.OnDeactivate();
		}
		
		/// <summary>
		/// Loads the layout, binds controls and caches the profiles. Then it either resumes the
		/// pending action for selectedFriend, when ModeGameArgs.EF is set, or reloads the whole
		/// list.
		/// </summary>
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			this.awaitingChallengeResults=false;
			this.gameUserConfig=global::Startup.SceneState.TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig() as XmlGameUserConfig;
			this.offlineProfile=(XmlGameOfflineProfile)(object)global::Startup.SceneState.TickGuarded<global::App.States.OfflineProfileStore>().GetCurrentOfflineProfile();
			this.ownNick=global::Startup.SceneState.TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().Player.Nickname;
			base.ChangeActiveSubstate((global::Core.GuiLayout)GuiReader.A(this,"StateGameMenuFriendDuel",null));
			((Magic.Gui.Unity.Controls.Control)(object)this.GetNextSibling()).LayoutCompleted=new Action(this.RefreshLayout);
			this.CanvasLine.IsVisible=false;
			this.ButtonStart.aQm=new Action<Magic.Gui.Unity.Controls.Button>(this.ButtonStartClicked);
			this.TextInputName.A(this.gameUserConfig.FriendDuelNick);
			// Duplicate and empty nicks are removed before any reload adds more.
			this.CleanupNickList();
			if (global::Startup.SceneState.TickGuarded<ModeGameArgs>().EF)
			{
				// EF is cleared at once, so the resume branch runs only once each time it is set.
				// selectedFriend, isWatching and friendChallenges still hold values from before
				// this activation.
				global::Startup.SceneState.TickGuarded<ModeGameArgs>().EF=false;
				if (this.isWatching)
				{
					global::App.RaceResults.DuelReplay replay=this.offlineProfile.DuelReplays.FirstOrDefault(new System.Func<global::App.RaceResults.DuelReplay,bool>(this.OnReplayCompare));
					if (replay!=null)
					{
						this.ProcessReplaySelected(replay,this.selectedFriend);
					}
				}
				else if (this.OnAllLoaded()>0)
				{
					global::H.Hq.HR duel=this.friendChallenges[this.selectedFriend].FirstOrDefault(new System.Func<global::H.Hq.HR,bool>(this.OnChallengeCompare));
					if (duel!=null)
					{
						this.OnLookupFriend(duel,this.selectedFriend);
					}
				}
				else
				{
					this.OnChallengeLookupReceived(this.selectedFriend);
				}
			}
			else
			{
				this.UpdateList();
			}
		}
		
		/// <summary>
		/// Counts the challenges with selectedFriend that pass OnChallengeIncoming (alA false and
		/// als equal to ownNick); for example 2 of 3 entries passing gives 2. It returns 0 when the
		/// list or key is missing.
		/// </summary>
		public int OnAllLoaded()
		{
			if (this.friendChallenges!=null && this.friendChallenges.ContainsKey(this.selectedFriend))
			{
				return this.friendChallenges[this.selectedFriend].Count(new System.Func<global::H.Hq.HR,bool>(this.OnChallengeIncoming));
			}
			return 0;
		}
		
		public bool HasReplays()
		{
			return this.offlineProfile.DuelReplays.FirstOrDefault(new System.Func<global::App.RaceResults.DuelReplay,bool>(this.OnReplayMatch)) != null;
		}
		
		/// <summary>
		/// Row heights come from the template's explicit height value, falling back to its bounds
		/// height, and are measured only while still zero. The rows are then re-stacked and both
		/// scrollers are refreshed if they exist.
		/// </summary>
		protected void RefreshLayout()
		{
			if (this.CanvasLine !=null && (this.LineRowHeight==0f))
			{
				this.LineRowHeight=this.CanvasLine.GetHeightValue().HasValue ? this.CanvasLine.GetHeightValue().Value : this.CanvasLine.GetBounds().height;
			}
			if (this.CanvasGroupMember!=null && (this.MemberRowHeight==0f))
			{
				this.MemberRowHeight=this.CanvasGroupMember.GetHeightValue().HasValue ? this.CanvasGroupMember.GetHeightValue().Value : this.CanvasGroupMember.GetBounds().height;
			}
			this.RecalculateLinesY();
			if (this.lineScroller!=null)
			{
				this.lineScroller.A();
			}
			if (this.groupScroller!=null)
			{
				this.groupScroller.A();
			}
		}
		
		/// <summary>
		/// For every challenge with the friend named by selectedChallenge.alq.ajP, true adds one to
		/// alQ and false adds one to alp; for example alQ 2 and alp 1 with true become 3 and 1.
		/// </summary>
		public void SetChallengeResponse(bool r0)
		{
			if (this.selectedChallenge!=null)
			{
				foreach (global::H.Hq.HR friend in this.friendChallenges[this.selectedChallenge.alq.ajP])
				{
					friend.alQ=r0 ? friend.alQ+1 : friend.alQ;
					friend.alp=r0 ? friend.alp : friend.alp+1;
				}
			}
		}
		
		/// <summary>
		/// The local player is removed from the member list, so they never get a challenge button
		/// against themselves. Each group type can be stored once per reload, because UpdateList
		/// clears groupMembers and Dictionary.Add rejects a repeated key.
		/// </summary>
		private void StoreGroup(global::Client.gp groupModel)
		{
			if (this.groupMembers==null)
			{
				this.groupMembers=new Dictionary<global::Client.gp.GroupType,List<global::Client.gp.gQ>>();
			}
			global::System.Collections.Generic.List<global::Client.gp.gQ> l=groupModel.ajT;
			l.RemoveAll(new global::System.Predicate<global::Client.gp.gQ>(this.OnMemberCompare));
			this.groupMembers.Add(groupModel.a(),l);
		}
		
		/// <summary>
		/// Keeps the first spelling of each nick and drops empties and case-insensitive repeats;
		/// for example ["Ann", "", "ann", "Bob"] becomes ["Ann", "Bob"].
		/// </summary>
		private void CleanupNickList()
		{
			List<string> aux=new List<string>();
			foreach (string d in this.offlineProfile.DuelNicks)
			{
				if (string.IsNullOrEmpty(d))
				{
					continue;
				}
				if (string.IsNullOrEmpty(aux.Find(delegate(string s) { return s.ToLower().Equals(d.ToLower()); })))
				{
					aux.Add(d);
				}
			}
			this.offlineProfile.DuelNicks=aux;
		}
		
		/// <summary>
		/// Rebuilds friendChallenges from the server list. For each entry the friend is whichever
		/// of alS or als is not the user, and A() and a() are swapped so that alQ and alp are
		/// always from that friend's side; for example with alS equal to the user, alQ takes A().
		/// </summary>
		private void UpdateAppFriends(global::System.Collections.Generic.IEnumerable<global::H.Hq.HR> friends)
		{
			this.friendChallenges=new Dictionary<string,List<global::H.Hq.HR>>();
			string user=global::Startup.SceneState.TickGuarded<global::App.States.ProfileStore>().GetCurrentProfile().Player.Nickname;
			foreach (global::H.Hq.HR friend in friends)
			{
				string friendName=friend.alS==user ? friend.als : friend.alS;
				int friendWins=friend.alS==user ? friend.A() : friend.a();
				int friendLosses=friend.alS==user ? friend.a() : friend.A();
				// Entries the user holds as alS are skipped while the friend is in
				// IgnoredOpenFriends, which RemoveCanvasLine fills. Any other entry clears the
				// friend from that list.
				if ((friend.alS==user && this.offlineProfile.IgnoredOpenFriends.Contains(friendName)))
				{
					continue;
				}
				this.offlineProfile.IgnoredOpenFriends.Remove(friendName);
				friend.alQ=friendWins;
				friend.alp=friendLosses;
				// Challenges whose aLY is in IgnoredFriendDuels stay off the rows, but the
				// friend's nick is still recorded in DuelNicks.
				if (!this.offlineProfile.IgnoredFriendDuels.Contains(friend.aLY))
				{
					bool playerCreated=this.friendChallenges.ContainsKey(friendName);
					if (!playerCreated)
					{
						List<global::H.Hq.HR> lstChallenges=new List<global::H.Hq.HR>();
						lstChallenges.Add(friend);
						this.friendChallenges.Add(friendName,lstChallenges);
					}
					else
					{
						this.friendChallenges[friendName].Add(friend);
					}
				}
				string nick=this.offlineProfile.DuelNicks.Find(delegate(string c) { return c.ToLower().Equals(friendName.ToLower()); });
				if (string.IsNullOrEmpty(nick))
				{
					this.offlineProfile.DuelNicks.Add(friendName);
				}
			}
			// Drops ignored ids the server no longer lists. The loop runs backwards so that
			// removing an item does not shift the indexes not yet visited.
			for (int i=this.offlineProfile.IgnoredFriendDuels.Count-1;i>=0;i--)
			{
				int requestId=this.offlineProfile.IgnoredFriendDuels[i];
				global::H.Hq.HR challenge=friends.FirstOrDefault(delegate(global::H.Hq.HR c) { return c.aLY==requestId; });
				if (challenge==null)
				{
					this.offlineProfile.IgnoredFriendDuels.Remove(requestId);
				}
			}
		}
		
		/// <summary>
		/// Builds one HP request per challenge passing OnChallengeSelfInvite (alA set and alS equal
		/// to ownNick), across all friends, passing the challenge's aLY.
		/// </summary>
		private List<global::i.GhostData> CreateOutgoingInvitations()
		{
			List<global::i.GhostData> response=new List<global::i.GhostData>();
			foreach (string first in this.friendChallenges.Keys)
			{
				List<global::H.Hq.HR> lstGameCreated=this.friendChallenges[first].FindAll(new global::System.Predicate<global::H.Hq.HR>(this.OnChallengeSelfInvite));
				foreach (global::H.Hq.HR invalidModel in lstGameCreated)
				{
					response.Add(new global::H.HP(this,invalidModel.aLY));
				}
			}
			return response;
		}
		
		/// <summary>
		/// Rebuilds the group panel from groupMembers. The templates are hidden, earlier clones are
		/// detached, and then for each group type a title row is added, followed by one member row
		/// per friend only while that group is open.
		/// </summary>
		private void PopulateGroups()
		{
			this.CanvasGroupTitle.IsVisible=false;
			this.CanvasGroupMember.IsVisible=false;
			if (this.groupCanvases!=null)
			{
				foreach (Magic.Gui.Unity.Controls.Canvas l in this.groupCanvases)
				{
					l.RemoveFromParent();
				}
			}
			(this.groupCanvases=new List<Magic.Gui.Unity.Controls.Canvas>()).Clear();
			foreach (global::Client.gp.GroupType key in this.groupMembers.Keys)
			{
				// The group type is copied into a loop-local variable, so each button's closure
				// keeps its own group type.
				global::Client.gp.GroupType groupTypeValue=key;
				List<global::Client.gp.gQ> friends=this.groupMembers[groupTypeValue];
				Magic.Gui.Unity.Controls.Canvas myGroup=(Magic.Gui.Unity.Controls.Canvas)this.CanvasGroupTitle.Clone(true);
				myGroup.IsVisible=true;
				myGroup.SetId("CanvasGroup"+groupTypeValue);
				Magic.Gui.Unity.Controls.Label labelTitle=myGroup.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelGroupTitle");
				// Title text is the translated group name plus the member count in brackets; the
				// icon is Fav for PRIVATE and Group for every other type.
				labelTitle.A(global::App2.StringTable.Translate("StateGameMenuFriendDuel."+groupTypeValue)+" ("+friends.Count+")");
				Magic.Gui.Unity.Controls.Image imageIcon=myGroup.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageIcon");
				string imageName=groupTypeValue==global::Client.gp.GroupType.PRIVATE ? "Fav" : "Group";
				imageIcon.A(global::App.Configuration.ResourceLoader.A(this,"Gui/Textures/Image"+imageName+".png") as Texture2D);
				Magic.Gui.Unity.Controls.Button buttonOpen=myGroup.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonOpen");
				buttonOpen.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.OnToggleState(groupTypeValue,true); };
				buttonOpen.IsVisible=!this.groupOpenStates[groupTypeValue];
				// Open and close buttons swap visibility by open state, and both are disabled for
				// an empty group, so it cannot be expanded.
				buttonOpen.SetEnabledSelf((friends.Count>0));
				Magic.Gui.Unity.Controls.Button buttonClose=myGroup.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonClose");
				buttonClose.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.OnToggleState(groupTypeValue,false); };
				buttonClose.IsVisible=this.groupOpenStates[groupTypeValue];
				buttonClose.SetEnabledSelf((friends.Count>0));
				Magic.Gui.Unity.Controls.Button buttonEdit=myGroup.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonEdit");
				buttonEdit.TooltipText=global::App2.StringTable.Translate("StateGameMenuFriendDuel.TooltipEdit");
				buttonEdit.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.ProcessEditClicked(groupTypeValue); };
				this.groupCanvases.Add(myGroup);
				this.CanvasGroupSwipe.AddChild(myGroup);
				if (this.groupOpenStates[groupTypeValue])
				{
					foreach (global::Client.gp.gQ friend in friends)
					{
						string friendValue=friend.aju;
						myGroup=(Magic.Gui.Unity.Controls.Canvas)this.CanvasGroupMember.Clone(true);
						myGroup.IsVisible=true;
						myGroup.SetId("CanvasMember"+friendValue);
						Magic.Gui.Unity.Controls.Button buttonMemberChallenge=myGroup.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonMemberChallenge");
						buttonMemberChallenge.TooltipText=global::App2.StringTable.Translate("StateGameMenuFriendDuel.TooltipChallenge");
						buttonMemberChallenge.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.OnChallengeLookupReceived(friendValue); };
						Magic.Gui.Unity.Controls.Label labelMember=myGroup.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelMember");
						labelMember.A(friendValue);
						this.groupCanvases.Add(myGroup);
						this.CanvasGroupSwipe.AddChild(myGroup);
					}
				}
			}
		}
		
		private void ProcessEditClicked(global::Client.gp.GroupType eType)
		{
			this.CanvasContent.IsVisible=false;
			global::Startup.SceneState.TickGuarded<StateEditGroup>().GroupKind=eType;
			this.PreUpdate<StateEditGroup>();
		}
		
		/// <summary>
		/// Rebuilds the friend rows from the templates. Friends with challenges come first, in
		/// dictionary order, then friendStats entries; each row id is "CanvasLine" plus the
		/// lowercased key, which the lookups elsewhere rely on.
		/// </summary>
		private void CreateLines()
		{
			this.CanvasLine.IsVisible=false;
			if (this.lineCanvases!=null)
			{
				foreach (Magic.Gui.Unity.Controls.Canvas l in this.lineCanvases)
				{
					l.RemoveFromParent();
				}
			}
			(this.lineCanvases=new List<Magic.Gui.Unity.Controls.Canvas>()).Clear();
			foreach (string key in this.friendChallenges.Keys)
			{
				string first=key;
				Magic.Gui.Unity.Controls.Canvas line=(Magic.Gui.Unity.Controls.Canvas)this.CanvasLine.Clone(true);
				line.IsVisible=true;
				line.SetId("CanvasLine"+first.ToLower());
				this.LoadLine(line,first);
				this.lineCanvases.Add(line);
				this.CanvasSwipe.AddChild(line);
			}
			foreach (string key2 in this.friendStats.Keys)
			{
				string friendName=key2;
				Magic.Gui.Unity.Controls.Canvas line=(Magic.Gui.Unity.Controls.Canvas)this.CanvasLine.Clone(true);
				line.IsVisible=true;
				line.SetId("CanvasLine"+friendName.ToLower());
				global::H.Hp.HQ friend=this.friendStats[friendName];
				Magic.Gui.Unity.Controls.Label labelName=line.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
				// When the stats carry alq, its ajP replaces friendName, so the label, replay
				// lookups and button closures all use that spelling.
				if (friend!=null && friend.alq!=null)
				{
					labelName.A(friend.alq.ajP);
					friendName=friend.alq.ajP;
				}
				else
				{
					labelName.A(friendName);
				}
				Magic.Gui.Unity.Controls.Label labelWins=line.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelWins");
				labelWins.A(string.Empty+friend.alQ);
				Magic.Gui.Unity.Controls.Label labelLoss=line.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelLoss");
				labelLoss.A(string.Empty+friend.alp);
				Magic.Gui.Unity.Controls.Button buttonChallenge=line.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonChallenge");
				Magic.Gui.Unity.Controls.Image imageVS=line.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageVs");
				buttonChallenge.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.OnChallengeLookupReceived(friendName); };
				buttonChallenge.TooltipText=global::App2.StringTable.Translate("StateGameMenuFriendDuel.TooltipChallenge");
				Magic.Gui.Unity.Controls.Canvas notifications=line.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasInvitations");
				notifications.IsVisible=false;
				Magic.Gui.Unity.Controls.Canvas watch=line.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasWatch");
				Magic.Gui.Unity.Controls.Button buttonWatch=watch.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonWatch");
				Magic.Gui.Unity.Controls.Label labelWatch=watch.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelValue");
				imageVS=watch.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageWatch");
				// Replays are matched on exact OpponentNick; the watch canvas is enabled only when
				// at least one replay matches, and the icon alpha follows that state.
				int replayCount=this.offlineProfile.DuelReplays.FindAll(delegate(global::App.RaceResults.DuelReplay o) { return o.OpponentNick.Equals(friendName); }).Count;
				labelWatch.A("("+replayCount+")");
				global::App.RaceResults.DuelReplay replay=(from e in this.offlineProfile.DuelReplays where e.OpponentNick.Equals(friendName) select e).FirstOrDefault();
				watch.SetEnabledSelf(replay!=null);
				imageVS.TintColor.a=watch.IsEnabled() ? WatchAlphaEnabled : WatchAlphaDisabled;
				buttonWatch.aQm=delegate(Magic.Gui.Unity.Controls.Button button)
				{
					global::Startup.SceneState.TickGuarded<FriendDuelWatchMenu>().FriendName=friendName;
					this.PreUpdate<FriendDuelWatchMenu>();
				};
				buttonWatch.TooltipText=global::App2.StringTable.Translate("StateGameMenuFriendDuel.TooltipWatch");
				Magic.Gui.Unity.Controls.Button buttonRemove=line.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonRemove");
				buttonRemove.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.RemoveCanvasLine(friendName); };
				this.lineCanvases.Add(line);
				this.CanvasSwipe.AddChild(line);
			}
		}
		
		/// <summary>
		/// Asks for stats (Hp) for each remembered nick that has no challenge list, matching
		/// case-insensitively; successful answers become friendStats rows.
		/// </summary>
		private List<global::i.GhostData> CreateIncomingInvitations()
		{
			List<global::i.GhostData> response=new List<global::i.GhostData>();
			foreach (string nick in this.offlineProfile.DuelNicks)
			{
				string existingDuel=this.friendChallenges.Keys.FirstOrDefault(delegate(string c) { return c.ToLower().Equals(nick.ToLower()); });
				if (string.IsNullOrEmpty(existingDuel))
				{
					response.Add(new global::H.Hp(this,nick));
				}
			}
			return response;
		}
		
		/// <summary>
		/// Stacks each row at index times row height; for example with 40 as the height the third
		/// line is placed at 80. The swipe canvas's aQr is read before its layout refresh and
		/// passed back through A afterwards, for both lists.
		/// </summary>
		private void RecalculateLinesY()
		{
			for (int i=0;i<this.lineCanvases.Count;i++)
			{
				Magic.Gui.Unity.Controls.Canvas t=this.lineCanvases[i];
				t.SetTopValue((float?)(i*this.LineRowHeight));
				t.RefreshLayout();
			}
			Vector2 prevCanvasPosition=this.CanvasSwipe.aQr;
			this.CanvasSwipe.RefreshLayout();
			this.CanvasSwipe.A((Vector2?)prevCanvasPosition);
			for (int j=0;j<this.groupCanvases.Count;j++)
			{
				Magic.Gui.Unity.Controls.Canvas group=this.groupCanvases[j];
				group.SetTopValue((float?)(j*this.MemberRowHeight));
				group.RefreshLayout();
			}
			prevCanvasPosition=this.CanvasGroupSwipe.aQr;
			this.CanvasGroupSwipe.RefreshLayout();
			this.CanvasGroupSwipe.A((Vector2?)prevCanvasPosition);
		}
		
		/// <summary>
		/// Full rebuild of both lists. New scrollers are made for the swipe canvases with app
		/// false, and the rows are then positioned.
		/// </summary>
		private void UpdateLinesPosition()
		{
			this.CreateLines();
			this.PopulateGroups();
			this.lineScroller=new global::i.CanvasScroller(this.CanvasSwipe,global::i.ScrollPresets.ik.apW);
			this.lineScroller.app=false;
			this.groupScroller=new global::i.CanvasScroller(this.CanvasGroupSwipe,global::i.ScrollPresets.ik.apW);
			this.groupScroller.app=false;
			this.RecalculateLinesY();
		}
		
		/// <summary>
		/// Stores the group's new open state and rebuilds only the group panel, leaving the friend
		/// rows alone.
		/// </summary>
		private void OnToggleState(global::Client.gp.GroupType eType, bool r)
		{
			this.groupOpenStates[eType]=r;
			this.PopulateGroups();
			this.RecalculateLinesY();
		}
		
		/// <summary>
		/// Removes the challenge from the local list before the server answers and queues HK with
		/// its aLY and true. selectedChallenge is read again when the HK result arrives in
		/// OnChildRemoved.
		/// </summary>
		private void OnLookupFriend(global::H.Hq.HR friend, string group)
		{
			this.selectedFriend=group;
			this.selectedChallenge=friend;
			this.friendChallenges[group].Remove(friend);
			global::H.HK acceptDecline=new global::H.HK(this,friend.aLY,true);
			global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(acceptDecline);
			this.PreUpdate<global::App.Gameplay.StateNetworkTransfer>();
		}
		
		/// <summary>
		/// Removes a friend's row. Incoming pending challenges are answered with HK false, and the
		/// friend is recorded in IgnoredOpenFriends when the player's own challenge is still open,
		/// so UpdateAppFriends hides those entries later. Replays of every challenge with the
		/// friend are deleted.
		/// </summary>
		private void RemoveCanvasLine(string nick)
		{
			Magic.Gui.Unity.Controls.Canvas line=this.lineCanvases.FirstOrDefault(delegate(Magic.Gui.Unity.Controls.Canvas c) { return c.GetId().Equals("CanvasLine"+nick.ToLower()); });
			if (line!=null)
			{
				// DuelNicks is searched with the exact casing given here.
				this.offlineProfile.DuelNicks.Remove(nick);
				bool needsSend=false;
				if (this.friendChallenges.ContainsKey(nick))
				{
					foreach (global::H.Hq.HR r in this.friendChallenges[nick])
					{
						if (!r.alA && r.als==this.ownNick)
						{
							global::H.HK acceptDecline=new global::H.HK(this,r.aLY,false);
							global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(acceptDecline);
							needsSend=true;
							this.PendingChallengeCount=Math.Max(0,this.PendingChallengeCount-1);
						}
						else if (!r.alA && r.alS==this.ownNick)
						{
							string openDuel=this.offlineProfile.IgnoredOpenFriends.Find(delegate(string s) { return s.Equals(r.als); });
							if (string.IsNullOrEmpty(openDuel))
							{
								this.offlineProfile.IgnoredOpenFriends.Add(r.als);
							}
						}
						this.offlineProfile.DuelReplays.RemoveAll(delegate(global::App.RaceResults.DuelReplay o2) { return o2.DuelId==r.aLY; });
					}
				}
				this.lineCanvases.Remove(line);
				line.RemoveFromParent();
				this.RecalculateLinesY();
				// The transfer is sent only when at least one decline was queued.
				if (needsSend)
				{
					this.PreUpdate<global::App.Gameplay.StateNetworkTransfer>();
				}
			}
		}
		
		/// <summary>
		/// Clears the cached friend data and queues one Hq request and gp requests for WEB and
		/// PRIVATE groups. The results arrive in OnChildRemoved.
		/// </summary>
		private void UpdateList()
		{
			if (this.friendChallenges!=null)
			{
				this.friendChallenges.Clear();
			}
			if (this.friendStats!=null)
			{
				this.friendStats.Clear();
			}
			if (this.groupMembers!=null)
			{
				this.groupMembers.Clear();
			}
			if (this.groupOpenStates==null)
			{
				this.groupOpenStates=new Dictionary<global::Client.gp.GroupType,bool>();
				this.groupOpenStates.Add(global::Client.gp.GroupType.FB,true);
				this.groupOpenStates.Add(global::Client.gp.GroupType.WEB,true);
				this.groupOpenStates.Add(global::Client.gp.GroupType.PRIVATE,true);
			}
			global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::H.Hq(this));
			global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::Client.gp(this,global::Client.gp.GroupType.WEB));
			global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::Client.gp(this,global::Client.gp.GroupType.PRIVATE));
			this.PreUpdate<global::App.Gameplay.StateNetworkTransfer>();
		}
		
		/// <summary>
		/// Challenging oneself shows an error, compared case-insensitively. A name of 3 or more
		/// characters opens the player search, while a shorter one is challenged directly; for
		/// example "Al" goes straight to the lookup and "Alex" goes to the search.
		/// </summary>
		private void StartChallenge()
		{
			if (((Magic.Gui.Unity.Controls.TextControl)this.TextInputName).G().ToLower().Equals(this.ownNick.ToLower()))
			{
				this.PreUpdate<global::App.States.ErrorScreen>().Text.A(global::App2.StringTable.Translate("StateGameMenuFriendDuel.ErrorChallengeSelf"));
			}
			else if (((Magic.Gui.Unity.Controls.TextControl)this.TextInputName).G().Length>=3)
			{
				global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateSearchPlayers>().SearchPattern=((Magic.Gui.Unity.Controls.TextControl)this.TextInputName).G();
				((global::Core.ControlNode)this).AddChild(global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateSearchPlayers>());
			}
			else
			{
				this.OnChallengeLookupReceived(((Magic.Gui.Unity.Controls.TextControl)this.TextInputName).G());
			}
		}
		
		/// <summary>
		/// currentDuel is cleared so the HM branch of OnChildRemoved builds a new one. HM and Hp
		/// for the same nick are queued together, because that branch reads both from one transfer.
		/// </summary>
		private void OnChallengeLookupReceived(string nick)
		{
			this.currentDuel=null;
			global::H.HM startDuel=new global::H.HM(this,nick);
			global::H.Hp nickStats=new global::H.Hp(this,nick);
			global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(startDuel);
			global::Startup.SceneState.TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(nickStats);
			this.PreUpdate<global::App.Gameplay.StateNetworkTransfer>();
		}
		
		/// <summary>
		/// Copies currentDuel into the race manager and user config: game mode from aLX, weather
		/// from aLZ, RaceType 10, and the track whose Id equals aLy. Existing ghosts are cleared,
		/// and one ghost is added only when aLx is not empty.
		/// </summary>
		private void InitiateGame(bool watching)
		{
			this.isWatching=watching;
			XmlGameEdition edition=(XmlGameEdition)(object)global::Startup.SceneState.TickGuarded<global::Ads.AppSettings>().edition;
			XmlGameUserConfig userConfig=(XmlGameUserConfig)(object)global::Startup.SceneState.TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();
			this.currentDuel.aLz=watching;
			global::Startup.SceneState.TickGuarded<global::App.Hud.RaceManager>().raceSession=this.currentDuel;
			userConfig.GameMode=(Magic.Game.Common.User.GameMode)(this.currentDuel.aLX);
			userConfig.RaceType=10;
			userConfig.Weather=this.currentDuel.aLZ;
			userConfig.TrackName=edition.GetTracks().FirstOrDefault(new System.Func<XmlAppTrack,bool>(this.OnTrackCompare)).Name;
			global::Startup.SceneState.TickGuarded<global::App.States.LoadingScreen>().PreviousScreen=global::Startup.SceneState.TickGuarded<ModeGameArgs>();
			global::Startup.SceneState.TickGuarded<global::ModeMenu>().OnModeSelected();
			global::Startup.SceneState.TickGuarded<global::App.Hud.RaceManager>().ghostManager.ReplaceEntries((List<global::Client.Ghost.GhostEntryData>)null);
			if (!string.IsNullOrEmpty(this.currentDuel.aLx))
			{
				global::Client.Ghost.GhostEntryData ghost=new global::Client.Ghost.GhostEntryData();
				ghost.ajg=this.currentDuel.aLx;
				ghost.ajf=this.currentDuel.aLv;
				ghost.ajG=false;
				ghost.ajH=this.currentDuel.alq;
				global::Startup.SceneState.TickGuarded<global::App.Hud.RaceManager>().ghostManager.AddEntry(ghost);
			}
			// The same alR value is both the ghost manager's leader rank and the race's initial
			// state.
			global::Startup.SceneState.TickGuarded<global::App.Hud.RaceManager>().ghostManager.SetLeaderRank(this.currentDuel.alR);
			global::Startup.SceneState.TickGuarded<global::App.Hud.RaceManager>().initialState=this.currentDuel.alR;
		}
		
		/// <summary>
		/// The opponent is whichever of the alJ and alj players is not ownNick. A replay is stored
		/// only when a challenge with that opponent has aLY equal to aln, and duration, score and
		/// stars come from that challenge.
		/// </summary>
		private void CreateReplay(global::H.HP game)
		{
			string invitor=game.alO.alJ.alm.ajP.Equals(this.ownNick) ? game.alO.alj.alm.ajP : game.alO.alJ.alm.ajP;
			global::H.Hq.HR duel=this.friendChallenges[invitor].FirstOrDefault(delegate(global::H.Hq.HR c) { return c.aLY.Equals(game.aln); });
			if (duel!=null)
			{
				global::App.RaceResults.DuelReplay replay=new global::App.RaceResults.DuelReplay();
				replay.DuelId=game.aln;
				replay.Duration=duel.aLy;
				replay.Score=duel.aLZ;
				replay.Stars=duel.aLX;
				replay.Ghost=game.alO;
				replay.OpponentNick=invitor;
				this.offlineProfile.DuelReplays.Add(replay);
			}
		}
		
		private void RefreshLines()
		{
			this.CreateLines();
			this.RecalculateLinesY();
		}
		
		/// <summary>
		/// Fills one row from friendChallenges[user], whose list must hold at least one entry.
		/// Name, alQ and alp come from the first challenge; when it has alq, ajP replaces user for
		/// every later lookup and closure on this row.
		/// </summary>
		private void LoadLine(Magic.Gui.Unity.Controls.Canvas line, string user)
		{
			global::H.Hq.HR game=this.friendChallenges[user][0];
			Magic.Gui.Unity.Controls.Label labelName=line.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			if (game!=null && game.alq!=null)
			{
				labelName.A(game.alq.ajP);
				user=game.alq.ajP;
			}
			else
			{
				labelName.A(user);
			}
			Magic.Gui.Unity.Controls.Label labelWins=line.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelWins");
			labelWins.A(string.Empty+game.alQ);
			Magic.Gui.Unity.Controls.Label labelLoss=line.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelLoss");
			labelLoss.A(string.Empty+game.alp);
			Magic.Gui.Unity.Controls.Canvas notifications=line.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasInvitations");
			Magic.Gui.Unity.Controls.Button buttonChallenge=line.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonChallenge");
			Magic.Gui.Unity.Controls.Label labelInvitations=notifications.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelInvitations");
			Magic.Gui.Unity.Controls.Image imageVS=line.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageVs");
			// Incoming challenges are those with alA false sent to the local player. The badge
			// shows the count, with anything above 99 shown as "99+"; for example 120 displays
			// "99+".
			int q1=this.friendChallenges[user].FindAll(delegate(global::H.Hq.HR c) { return !c.alA && c.als.Equals(this.ownNick); }).Count;
			labelInvitations.A(string.Empty+(q1>99 ? "99+" : q1.ToString()));
			// With an incoming challenge, the button accepts the first one and shows the VsIn icon
			// and accept tooltip; otherwise it sends a new challenge with the VsOut icon.
			global::H.Hq.HR existingDuel=this.friendChallenges[user].FirstOrDefault(delegate(global::H.Hq.HR c) { return !c.alA && c.als.Equals(this.ownNick); });
			notifications.IsVisible=existingDuel!=null;
			if (existingDuel!=null)
			{
				buttonChallenge.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.OnLookupFriend(existingDuel,user); };
			}
			else
			{
				buttonChallenge.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.OnChallengeLookupReceived(user); };
			}
			imageVS.A(global::App.Configuration.ResourceLoader.A(this,"Gui/Textures/ImageVs"+(existingDuel!=null ? "In" : "Out")+".png") as Texture2D);
			buttonChallenge.TooltipText=global::App2.StringTable.Translate("StateGameMenuFriendDuel.Tooltip"+((existingDuel!=null) ? "AcceptChallenge" : "Challenge"));
			Magic.Gui.Unity.Controls.Canvas watch=line.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasWatch");
			Magic.Gui.Unity.Controls.Button buttonWatch=watch.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonWatch");
			Magic.Gui.Unity.Controls.Label labelWatch=watch.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelValue");
			imageVS=watch.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageWatch");
			int q2=this.offlineProfile.DuelReplays.FindAll(delegate(global::App.RaceResults.DuelReplay o2) { return o2.OpponentNick.Equals(user); }).Count;
			labelWatch.A("("+q2+")");
			global::App.RaceResults.DuelReplay replay=(from e in this.offlineProfile.DuelReplays where e.OpponentNick.Equals(user) select e).FirstOrDefault();
			watch.SetEnabledSelf(replay!=null);
			imageVS.TintColor.a=watch.IsEnabled() ? WatchAlphaEnabled : WatchAlphaDisabled;
			buttonWatch.aQm=delegate(Magic.Gui.Unity.Controls.Button button)
			{
				global::Startup.SceneState.TickGuarded<FriendDuelWatchMenu>().FriendName=user;
				this.PreUpdate<FriendDuelWatchMenu>();
			};
			buttonWatch.TooltipText=global::App2.StringTable.Translate("StateGameMenuFriendDuel.TooltipWatch");
			Magic.Gui.Unity.Controls.Button buttonRemove=line.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonRemove");
			buttonRemove.aQm=delegate(Magic.Gui.Unity.Controls.Button button) { this.RemoveCanvasLine(user); };
		}
		
		/// <summary>
		/// Builds a watch-only DuelStatus from a stored replay and starts it. The invitor (alJ)
		/// fills alR and the invitee (alj) fills alq and the ghost fields.
		/// </summary>
		private void ProcessReplaySelected(global::App.RaceResults.DuelReplay replay, string user)
		{
			if (replay!=null)
			{
				this.selectedFriend=user;
				replay.Ghost.A();
				this.currentDuel=new global::H.DuelStatus();
				this.currentDuel.aLY=replay.DuelId;
				this.currentDuel.aLX=replay.Stars;
				this.currentDuel.aLZ=replay.Score;
				this.currentDuel.aLy=replay.Duration;
				this.currentDuel.alA=true;
				int invitorScore=replay.Ghost.alJ.alM.Value;
				int inviteeScore=replay.Ghost.alj.alM.Value;
				// The invitor wins with a nonzero score that is either the only score or the lower
				// one; for example 5200 against 6100 wins, and 0 never wins. ala is true only when
				// that winner is ownNick.
				bool invitorAWinner=invitorScore>0 && (inviteeScore==0 || invitorScore<inviteeScore);
				this.currentDuel.ala=invitorAWinner && replay.Ghost.alJ.alm.ajP.Equals(this.ownNick);
				this.currentDuel.alR=replay.Ghost.alJ.alm;
				this.currentDuel.alq=replay.Ghost.alj.alm;
				this.currentDuel.aLx=replay.Ghost.alj.alk;
				this.currentDuel.aLv=replay.Ghost.alj.alK;
				this.InitiateGame(true);
			}
		}
		
		/// <summary>
		/// Lowercases only the candidate nick before comparing it with alq.ajP as stored.
		/// </summary>
		private bool OnLoginCompare(string r)
		{
			return r.ToLower().Equals(this.currentDuel.alq.ajP);
		}
		
		/// <summary>
		/// Finds the row of selectedFriend through the lowercased id scheme set in CreateLines.
		/// </summary>
		private bool OnLineFind(Magic.Gui.Unity.Controls.Canvas r)
		{
			return r.GetId().Equals("CanvasLine"+this.selectedFriend.ToLower());
		}
		
		private void ButtonStartClicked(Magic.Gui.Unity.Controls.Button r)
		{
			this.StartChallenge();
		}
		
		private bool OnReplayCompare(global::App.RaceResults.DuelReplay r)
		{
			return r.OpponentNick.Equals(this.selectedFriend);
		}
		
		/// <summary>
		/// Same test as OnChallengeIncoming: an open challenge (alA false) whose als is the local
		/// player.
		/// </summary>
		private bool OnChallengeCompare(global::H.Hq.HR c)
		{
			return !c.alA && c.als.Equals(this.ownNick);
		}
		
		private bool OnChallengeIncoming(global::H.Hq.HR c)
		{
			return !c.alA && c.als.Equals(this.ownNick);
		}
		
		private bool OnReplayMatch(global::App.RaceResults.DuelReplay r)
		{
			return r.OpponentNick.Equals(this.selectedFriend);
		}
		
		private bool OnMemberCompare(global::Client.gp.gQ c)
		{
			return c.aju.Equals(this.ownNick);
		}
		
		/// <summary>
		/// Matches challenges with alA set whose alS is the local player; these get HP requests in
		/// CreateOutgoingInvitations.
		/// </summary>
		private bool OnChallengeSelfInvite(global::H.Hq.HR c)
		{
			return c.alA && c.alS.Equals(this.ownNick);
		}
		
		/// <summary>
		/// Track lookup for InitiateGame, matching the track Id to currentDuel.aLy.
		/// </summary>
		private bool OnTrackCompare(XmlAppTrack t)
		{
			return t.Id==this.currentDuel.aLy;
		}
	}
}
