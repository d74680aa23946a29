/*
 * Lets the player edit a group or friend list by moving profiles between two scrolling lists and
 * then sending the changes. OnActivate wires the buttons and requests profile data, either through
 * a FacebookRankingHandler child or directly as a gp command. OnChildRemoved receives the results
 * and splits the profiles into members and candidates. AddMember and RemoveMember move one entry
 * between those dictionaries, record or cancel a pending change, and redraw both lists.
 * SubmitChanges queues one command per pending change plus a refresh, and a successful change
 * result closes the state.
 */
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using System;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;
using H;
using Ads;
using App.Gameplay;
using App.States;
using Startup;
using App2;
using App.Configuration;
using i;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Logger = Core.Logger;

namespace App.FriendDuels
{
    public class StateEditGroup : SceneState
    {
        public gp.GroupType GroupKind;

        public Magic.Gui.Unity.Controls.Button ButtonBack;
        public Magic.Gui.Unity.Controls.Button ButtonCancel;
        public Magic.Gui.Unity.Controls.Button ButtonNext;
        public Magic.Gui.Unity.Controls.Button ButtonSearch;
        public Magic.Gui.Unity.Controls.Canvas CanvasFriends;
        public Magic.Gui.Unity.Controls.Canvas CanvasMembers;
        public Magic.Gui.Unity.Controls.Image ImageGroupIcon;
        public Magic.Gui.Unity.Controls.Label LabelAdd;
        public Magic.Gui.Unity.Controls.Label LabelGroupTitle;
        public Magic.Gui.Unity.Controls.Label LabelMembers;
        public Magic.Gui.Unity.Controls.TextInput TextInputSearch;

        // private
        private Dictionary<gp.gQ, HE.He> pendingChanges = new Dictionary<gp.gQ, HE.He>();
        /// <summary>
        /// Profiles offered for adding, keyed by ajV; members holds the profiles currently shown as
        /// in the group, under the same key.
        /// </summary>
        private Dictionary<int, gp.gQ> candidates = new Dictionary<int, gp.gQ>();
        private List<MemberItem> candidateItems = new List<MemberItem>();
        private List<gp.gQ> facebookFriends = new List<gp.gQ>();
        private List<gp.gQ> groupProfiles = new List<gp.gQ>();
        private Dictionary<int, gp.gQ> members = new Dictionary<int, gp.gQ>();
        private List<MemberItem> memberItems = new List<MemberItem>();
        private int groupId = 0;
        private string ownNickname;
        private CanvasScroller friendsScroller;
        private CanvasScroller membersScroller;

        // public
        public GameMode CurrentGameMode;

        /// <summary>
        /// OnDeactivate resets this to -1 and CurrentGameMode to DEFAULT, so both have to be set
        /// again before each activation; on the Facebook path both are handed to
        /// FacebookRankingHandler.
        /// </summary>
        public int GroupIndex;


        public List<gp.gQ> GetGroupMembers()
        {
            List<gp.gQ> re = groupProfiles.ToList ();
            return re;
        }

        public override void OnChildRemoved(ControlNode evt)
        {
            base.OnChildRemoved(evt);

            // if we got the search result we update the canvas and return
            if (evt is StateSearchPlayers) {
                StateSearchPlayers results = evt as StateSearchPlayers;
                // don't add the search result, if the user 
                // is the current user or already added
                if (results.SelectedPlayer != null && !results.SelectedPlayer.PlayerName.Equals(this.ownNickname, StringComparison.CurrentCultureIgnoreCase)) {
                    gp.gQ item = new gp.gQ();
                    item.aju = results.SelectedPlayer.PlayerName;
                    item.ajV = results.SelectedPlayer.PlayerId;
                    // A picked player first becomes a candidate if it isn't one yet, then is moved
                    // by AddMember. AddMember returns early when that id is already a member. A
                    // null pick changes nothing.
                    if (candidates.ContainsKey(item.ajV) == false) {
                        candidates.Add(item.ajV, item);
                    }
                    AddMember(item.ajV);
                }
                return;
            }
            if (evt is FacebookRankingHandler) {
                // After the Facebook handler closes, two profile commands are queued in one
                // transfer, one for this GroupKind and one for GroupType.FB, so both results are
                // handled in the loop below.
                gp profiles = new gp(this, this.GroupKind);
                TickGuarded<StateNetworkTransfer>().AddCommand(profiles);

                profiles = new gp(this, gp.GroupType.FB);
                TickGuarded<StateNetworkTransfer>().AddCommand(profiles);

                this.PreUpdate<StateNetworkTransfer>();
                return;
            }

            StateNetworkTransfer m = evt as StateNetworkTransfer;
            if (m != null) {

                // check if the group was loaded
                CreateGroupRequest groupXml = m.GetChildrenOfType<CreateGroupRequest>();
                // A successful CreateGroupRequest supplies the group id; an aborted transfer or a
                // true E() leaves groupId as it was.
                if (groupXml != null && groupXml.E() == false && m.GetIsAborted() == false) {
                    groupId = groupXml.GroupId;
                }

                // check the profiles, since we have four possible results we need to handle this sequentially
                List<gp> userprofiles = m.AddSingletonChild<gp>();
                foreach (gp profiles in userprofiles) {
                    if (profiles != null && profiles.E() == false && m.GetIsAborted() == false) {
                        // An FB result only replaces facebookFriends and doesn't redraw. Its icons
                        // take effect only when a group-kind result is handled later in this loop
                        // or in a later transfer.
                        if (profiles.a() == gp.GroupType.FB) {
                            facebookFriends.Clear();
                            facebookFriends = profiles.ajT;
                        } else {
                            // A non-negative ajs is taken as the group id. Otherwise, for GROUP
                            // kind only, a CreateGroupRequest carrying the player's nickname is
                            // queued and the transfer shown again; its result sets groupId in the
                            // check above.
                            if (profiles.ajs >= 0) {
                                groupId = profiles.ajs;
                            } else if (this.GroupKind == gp.GroupType.GROUP) {
                                String nickname = TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname;
                                CreateGroupRequest gDCreate = new CreateGroupRequest(this, nickname);
                                TickGuarded<StateNetworkTransfer>().AddCommand(gDCreate);

                                this.PreUpdate<StateNetworkTransfer>();
                            }

                            groupProfiles.Clear();
                            groupProfiles = profiles.ajT;

                            // Order matters here. ClearUnknownIcons first blanks ajU on profiles
                            // whose nickname isn't among facebookFriends. RebuildLists then splits
                            // the profiles and adds Facebook friends as candidates, and
                            // RefreshLists draws them. Without the Facebook path facebookFriends
                            // is empty, so every ajU is blanked and each row gets the plain user
                            // icon.
                            ClearUnknownIcons();
                            RebuildLists();
                            RefreshLists();
                        }
                    }
                }


                // check result of usermanagment
                HE removeXml = m.GetChildrenOfType<HE>();
                // An HE result takes priority, and Hd is looked at only when no HE child exists.
                // Either one closes the state when its E() is false and the transfer wasn't
                // aborted, which is how a successful SubmitChanges ends.
                if (removeXml != null) {
                    if (removeXml.E() == false && m.GetIsAborted() == false) {
                        Close();
                    }
                } else {
                    Hd unfriendXml = m.GetChildrenOfType<Hd>();
                    if (unfriendXml != null) {
                        if (unfriendXml.E() == false && m.GetIsAborted() == false) {
                            Close();
                        }
                    }
                }

                return;
            }
        }

        public override void OnDeactivate()
        {
            pendingChanges.Clear();
            facebookFriends.Clear();
            candidateItems.Clear();
            candidates.Clear();
            memberItems.Clear();
            members.Clear();
            groupId = 0;
            GroupIndex = -1;
            CurrentGameMode = GameMode.DEFAULT;
            TickGuarded<MenuBarManager>().RequestStateChange(this);


            base.OnDeactivate();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Members left over from an earlier run are dropped first. A default profile closes
            // the state at once, before the layout is loaded.
            members.Clear();

            TickGuarded<MenuBarManager>().ChangeToState(this);
            // if the profile is the default profile we don't need the navigation page and submit page
            if (TickGuarded<ProfileStore>().GetCurrentProfile().IsDefaultProfile) {
                Close();
                return;
            }
            ownNickname = TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname;

            // The button, canvas and label fields are used right after this call, so they must be
            // set by the time it returns.
            ChangeActiveSubstate(GuiReader.A(this, "StateEditGroup"));


            // OnLayoutCompleted runs when the next sibling reports its layout done, and
            // RefreshLists also calls it after each redraw.
            GetNextSibling().LayoutCompleted = this.OnLayoutCompleted;

            ButtonBack.aQm = this.OnBackClicked;
            ButtonCancel.aQm = this.OnCancelClicked;
            ButtonNext.aQm = this.OnNextClicked;
            ButtonSearch.aQm = this.OnSearchClicked;
            // Cancel stays hidden until the first add or remove, which swaps it in for Back; both
            // buttons close without sending anything.
            ButtonCancel.IsVisible = false;

            friendsScroller = new CanvasScroller(CanvasFriends, ScrollPresets.ik.apW);
            membersScroller = new CanvasScroller(CanvasMembers, ScrollPresets.ik.apW);

            UpdateTitle();

            XmlProfile profile = TickGuarded<ProfileStore>().GetCurrentProfile();
            // The Facebook path is taken only for SocialNetworkType 2 with a non-empty SocialId on
            // the mobile platform, and its handler's removal queues the profile commands. Every
            // other case queues the GroupKind command directly, so facebookFriends stays empty.
            if (profile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(profile.Player.SocialId) && Logger.I() == MagicPlatform.MOBILE) {
                FacebookRankingHandler fbProfiles = TickGuarded<FacebookRankingHandler>();
                fbProfiles.RaceId = GroupIndex;
                fbProfiles.RaceGameMode = CurrentGameMode;
                fbProfiles.RaceWeather = Weather.SUN;
				this.PreUpdate<FacebookRankingHandler>();
			} else {
				gp profiles = new gp(this, GroupKind);
				TickGuarded<StateNetworkTransfer>().AddCommand(profiles);
				
				this.PreUpdate<StateNetworkTransfer>();
			}
        }

        public override void Tick()
        {
            base.Tick();

            if (membersScroller != null && CanvasMembers != null) {
                if (CanvasMembers.IsVisible && !GetParent()) {
                    membersScroller.Update();
                }
            }
            if (friendsScroller != null && CanvasFriends != null) {
                if (CanvasFriends.IsVisible && !GetParent()) {
                    friendsScroller.Update();
                }
            }
        }


        public void SearchMember()
        {
            String key = TextInputSearch.G();
            // Both checks compare case-insensitively under the current culture, so "PLAYER"
            // matches "player". A match with the player's own nickname or an existing member shows
            // an error instead of starting a search.
            if (key.Equals(ownNickname, StringComparison.CurrentCultureIgnoreCase)) {
                this.PreUpdate<ErrorScreen>().Text.A(StringTable.Translate("StateEditGroup.MemberAlreadyAdded"));
                return;
            }

            foreach (KeyValuePair<int, gp.gQ> kvp in members) {
                if (kvp.Value.aju.Equals(key, StringComparison.CurrentCultureIgnoreCase)) {
                    this.PreUpdate<ErrorScreen>().Text.A(StringTable.Translate("StateEditGroup.MemberAlreadyAdded"));
                    return;
                }
            }
            List<gp.gQ> memberList = members.Values.ToList();
            // Member nicknames and the player's own nickname are excluded from the search.
            // Candidates aren't excluded, so one can be picked and is then moved by AddMember.
            List<string> excluded = memberList.Select<gp.gQ, string>(GetNickname).ToList();
            excluded.Add(ownNickname);
            TickGuarded<StateSearchPlayers>().ExcludedPlayerNames = excluded;
            TickGuarded<StateSearchPlayers>().SearchPattern = TextInputSearch.G();
            this.PreUpdate<StateSearchPlayers>();
        }

        /// <summary>
        /// Moves a candidate into members. item has to be a key of candidates unless it is already
        /// a member, since the indexer throws for a missing key. A pending change on a candidate
        /// can only be a removal, so adding it back cancels that change. Otherwise GetAddMembership
        /// must return something other than aLB, or nothing moves. Cancel replaces Back even when
        /// nothing moves.
        /// </summary>
        private void AddMember(int item)
        {
            ButtonCancel.IsVisible = true;
            ButtonBack.IsVisible = false;
            if (members.ContainsKey(item)) {
                Logger.a("member is already added.");
                return;
            }
            gp.gQ member = candidates[item];
            if (pendingChanges.ContainsKey(member)) {
                pendingChanges.Remove(member);
            } else {
                HE.He membership = this.GetAddMembership(member.ajv, !string.IsNullOrEmpty(member.ajU));
                if (membership == HE.He.aLB) {
                    // user to kick out from the group is not a member of the group
                    return;
                }
                pendingChanges.Add(member, membership);
            }
            candidates.Remove(item);
            members.Add(item, member);
            RefreshLists();
        }

        private void ClearUnknownIcons()
        {
            // removes unknown icon type
            foreach (gp.gQ profile in groupProfiles) {
                // Nicknames are compared with ==, so matching is case-sensitive. A profile without
                // a matching friend loses its ajU text, which makes FillItem show the user icon
                // and no second label line.
                bool unknown = true;
                foreach (gp.gQ facebookFriend in facebookFriends) {
                    if (profile.aju == facebookFriend.aju) {
                        unknown = false;
                        break;
                    }
                }
                if (unknown) {
                    profile.ajU = string.Empty;
                }
            }
        }

        private HE.He GetAddMembership(gq.gR acceptState, bool isNoFacebookFriend)
        {
            // Only aKB, the zero value and ajw map to aLE, and AddFacebookFriends sets ajw on the
            // friends it adds, so those qualify. Any other state yields aLB, which AddMember
            // treats as no change.
            if (acceptState == gq.gR.aKB || acceptState == 0 || acceptState == gq.gR.ajw) {
                return HE.He.aLE;
            }
            Logger.a("current membership status is wrong: " + acceptState);
            return HE.He.aLB;
        }

        private HE.He GetRemoveMembership(gq.gR acceptState)
        {
            // Only the two states SplitProfiles counts as membership can be removed: ajx gives aLd
            // and ajY gives aLD. Anything else gives aLB, and RemoveMember then drops the removal.
            if (acceptState == gq.gR.ajx) {
                return HE.He.aLd;
            }
            if (acceptState == gq.gR.ajY) {
                return HE.He.aLD;
            }
            Logger.a("current membership status is wrong: " + acceptState);
            return HE.He.aLB;
        }

        private void Close()
        {
            RemoveSelf();
        }

        private Canvas GetListTemplate(Canvas canvas)
        {
            Canvas result = null;
            // The first Canvas child becomes the hidden template. Every later Canvas child, such
            // as a row cloned by an earlier FillList, is removed, so repeated fills don't pile up
            // rows. Non-canvas children stay, and null is returned when no Canvas child exists.
            if (canvas.GetChildren().Count <= 0) {
                Logger.a("UpdateList: no child nodes found.");
            } else {
                List<Canvas> removing = new List<Canvas>();
                foreach (Control control in canvas.GetChildren()) {
                    if (control is Canvas) {
                        if (result == null) {
                            result = control as Canvas;
                            result.IsVisible = false;
                        } else {
                            Canvas controlChild = control as Canvas;
                            removing.Add(controlChild);
                        }
                    }
                }
                foreach (Canvas surplus in removing) {
                    surplus.RemoveFromParent();
                }
                if (result == null) {
                    Logger.a("UpdateList: no list item found.");
                }
            }
            return result;
        }


        private void OnLayoutCompleted()
        {
            if (membersScroller != null) {
                membersScroller.A();
            }
            if (friendsScroller != null) {
                friendsScroller.A();
            }
        }

        private void RemoveMember(int item)
        {
            ButtonCancel.IsVisible = true;
            ButtonBack.IsVisible = false;
            // Mirrors AddMember, and item has to be a key of members. Example: removing a member
            // whose ajv is ajx records aLd. Adding it back before submitting deletes that record,
            // leaving nothing to send for that profile.
            gp.gQ member = members[item];
            if (pendingChanges.ContainsKey(member)) {
                pendingChanges.Remove(member);
            } else {
                HE.He membership = this.GetRemoveMembership(member.ajv);
                if (membership == HE.He.aLB) {
                    // user to kick out from the group is not a member of the group
                    return;
                }
                pendingChanges.Add(member, membership);
            }
            members.Remove(item);
            candidates.Add(item, member);
            RefreshLists();
        }

        private void SubmitChanges()
        {
            // With nothing pending the state just closes. Otherwise each change becomes a command.
            // For PRIVATE that is an Hd with the nickname and true only for aLE; for other kinds
            // it is an HE with the stored value, groupId and nickname. A gp refresh for this
            // GroupKind is queued last in the same transfer.
            if (pendingChanges.Count <= 0) {
                Close();
                return;
            }
            foreach (KeyValuePair<gp.gQ, HE.He> item in pendingChanges) {
                if (this.GroupKind == gp.GroupType.PRIVATE) {
                    HE.He membership = item.Value;
                    bool accepted = membership == HE.He.aLE;
                    Hd friendRequest = new Hd(this, item.Key.aju, accepted);
                    TickGuarded<StateNetworkTransfer>().AddCommand(friendRequest);
                } else {
                    HE groupRequest = new HE(this, item.Value, groupId, item.Key.aju);
                    TickGuarded<StateNetworkTransfer>().AddCommand(groupRequest);
                }
            }
            gp refresh = new gp(this, this.GroupKind);
            TickGuarded<StateNetworkTransfer>().AddCommand(refresh);
            this.PreUpdate<StateNetworkTransfer>();
        }

        private void FillItem(MemberItem ui, gp.gQ friend)
        {
            if (ui.LabelMember != null) {
                string text = friend.aju;
                // A non-empty ajU adds a second label line and selects the Facebook icon;
                // otherwise the plain user icon is used.
                if (!string.IsNullOrEmpty(friend.ajU)) {
                    text = text + "\n" + friend.ajU;
                }
                ui.LabelMember.A(text);
            }

            if (ui.ImageIcon != null) {
                if (string.IsNullOrEmpty(friend.ajU)) {
                    ui.ImageIcon.A(ResourceLoader.A(this, "Gui/Textures/ImageUser.png") as Texture2D);
                } else {
                    ui.ImageIcon.A(ResourceLoader.A(this, "Gui/Textures/Facebook.png") as Texture2D);
                }
            }
        }

        private void AddFacebookFriends()
        {
            // add the facebook friends, if they are not listed yet
            foreach (gp.gQ online in facebookFriends) {
                // The player's own nickname and ids already listed are skipped. The rest become
                // candidates with ajv set to ajw, so GetAddMembership accepts them.
                if (online.aju == this.ownNickname) {
                    continue;
                }
                int idx = online.ajV;
                if (members.ContainsKey(idx) == false && candidates.ContainsKey(idx) == false) {
                    online.ajv = gq.gR.ajw;
                    candidates.Add(idx, online);
                }
            }
        }

        private void RebuildLists()
        {
            SplitProfiles();

            AddFacebookFriends();
        }

        private void SplitProfiles()
        {
            members.Clear();
            candidates.Clear();
            foreach (gp.gQ profile in groupProfiles) {
                if (profile.aju == this.ownNickname) {
                    continue;
                }
                // Only ajx and ajY count as membership; every other state makes the profile a
                // candidate. The player's own profile goes into neither list, so the title count
                // leaves it out.
                if (profile.ajv == gq.gR.ajx || profile.ajv == gq.gR.ajY) {
                    members.Add(profile.ajV, profile);
                } else {
                    candidates.Add(profile.ajV, profile);
                }
            }
        }


        private void UpdateTitle()
        {
            // The key is "Group." plus the enum name. For GROUP kind the player's nickname is
            // appended, so three other members read as the translated title, the nickname and
            // "(3)". PRIVATE uses the Fav icon and any other kind the Fb icon.
            string title = StringTable.Translate("Group." + (this.GroupKind));
            string iconName;
            if (GroupKind == gp.GroupType.GROUP) {
                iconName = "Group";
                string myName = TickGuarded<ProfileStore>().GetCurrentProfile().Player.Nickname;
                title = title + " " + myName;
                LabelAdd.A(StringTable.Translate("StateEditGroup.AddToGroup"));
                LabelMembers.A(StringTable.Translate("StateEditGroup.GroupMembers"));
            } else if (GroupKind == gp.GroupType.PRIVATE) {
                iconName = "Fav";
                LabelAdd.A(StringTable.Translate("StateEditGroup.AddToFriends"));
                LabelMembers.A(StringTable.Translate("StateEditGroup.FriendMembers"));
            } else {
                iconName = "Fb";
                LabelAdd.A(StringTable.Translate("StateEditGroup.AddToFriends"));
                LabelMembers.A(StringTable.Translate("StateEditGroup.FriendMembers"));
            }

            ImageGroupIcon.A(ResourceLoader.A(this, "Gui/Textures/Image" + iconName + ".png") as Texture2D);

            int noOfMembers = members.Count;
            LabelGroupTitle.A(title + " (" + noOfMembers + ")");
        }


        private void FillList(Canvas canvas, Dictionary<int, gp.gQ> friends, List<MemberItem> uis, bool addmember)
        {
            uis.Clear();

            Canvas child = this.GetListTemplate(canvas);
            if (child == null) {
                return;
            }
            // Rows are stacked by index times the template height: with a 40-unit template, rows
            // sit at 0, 40 and 80. Each row gets its own MemberActions, so its buttons know which
            // id to move.
            int count = 0;
            foreach (gp.gQ friend in friends.Values) {
                MemberActions actions = new MemberActions();
                actions.Owner = this;
                actions.MemberId = friend.ajV;

                Canvas clone = child.Clone(true) as Canvas;
                canvas.AddChild(clone);
                clone.SetTopValue(count * child.GetHeightValue());
                clone.SetY(count * child.GetBounds().height);
                count++;

                clone.IsVisible = true;
                MemberItem ui = new MemberItem(clone);
                uis.Add(ui);

                clone.RefreshLayout();

                this.FillItem(ui, friend);

                ui.ButtonAdd.IsVisible = addmember;
                ui.ButtonRemove.IsVisible = !addmember;
                ui.ButtonAdd.aQm = actions.OnAddClicked;
                ui.ButtonRemove.aQm = actions.OnRemoveClicked;
            }

            Vector2 start = canvas.aQr;

            canvas.RefreshLayout();

            canvas.A(start);
        }

        private void RefreshLists()
        {
            // Candidates are drawn with Add buttons and members with Remove buttons; the title is
            // updated afterwards so its count matches members.
            this.FillList(CanvasFriends, candidates, candidateItems, true);
            this.FillList(CanvasMembers, members, memberItems, false);

            UpdateTitle();
            OnLayoutCompleted();
        }


        private void OnBackClicked(Button b)
        {
            Close();
        }

        private void OnCancelClicked(Button b)
        {
            Close();
        }
        private void OnNextClicked(Button b)
        {
            SubmitChanges();
        }

        private void OnSearchClicked(Button b)
        {
            this.SearchMember();
        }

        private static String GetNickname(gp.gQ arg)
        {
            return arg.aju;
        }

        private class MemberItem
        {
            /// <summary>
            /// FillList sets both buttons without null checks, so every row template needs controls
            /// with these ids; the image and label are checked before use.
            /// </summary>
            public Magic.Gui.Unity.Controls.Button ButtonAdd;
            public Magic.Gui.Unity.Controls.Button ButtonRemove;
            public Magic.Gui.Unity.Controls.Image ImageIcon;
            public Magic.Gui.Unity.Controls.Label LabelMember;

            public MemberItem(Control clone)
            {
                ImageIcon = clone.GetControlById<Image>("ImageIcon");
                ButtonRemove = clone.GetControlById<Button>("ButtonRemove");
                ButtonAdd = clone.GetControlById<Button>("ButtonAdd");
                LabelMember = clone.GetControlById<Label>("LabelMember");
            }
        }

        /// <summary>
        /// Binds one row's member id to the owner, so that row's button callbacks call AddMember or
        /// RemoveMember with it.
        /// </summary>
        private sealed class MemberActions
        {
            internal int MemberId;
            internal StateEditGroup Owner;

            public MemberActions()
            {
            }

            internal void OnAddClicked(Button button)
            {
                Owner.AddMember(MemberId);
            }

            internal void OnRemoveClicked(Button button)
            {
                Owner.RemoveMember(MemberId);
            }
        }
    }
}
