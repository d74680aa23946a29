/*
 * Keeps the current player's achievements: a container loaded from the offline profile, a queue of
 * locally triggered ids awaiting the server, and the notifications and credit that new
 * achievements produce. AddSingletonChild builds the ranks request and the gI fetch, and
 * CreateScriptProxy builds the Hb send command from the queue. HandleCommandResult reads the
 * finished transfer, clears the queue and applies fetched lists once ranks are available.
 * SetAchievements records what is new against the stored lists, shows one gift popup for the
 * summed credit, replaces the lists and saves. A profile change reloads everything through OnEvent
 * and PreUpdate, and container is first set in OnActivate.
 */
namespace App.Gameplay
{
    using Ads;
    using App.States;
    using App2;
    using Client;
    using Core;
    using H;
    using i;
    using Magic.Game.Common.Profile;
    using Startup;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AchievementManager : SceneState
    {
        public List<AchievementLevelRecord> Achievements = new List<AchievementLevelRecord>();
        public const int TotalAchievementCount = 0x27;
        /// <summary>
        /// Holds the last fetch result taken from a transfer. When ranks were requested but have
        /// not arrived, it keeps that result until the ranks come in. SetAchievements and
        /// AddSingletonChild reset it to null.
        /// </summary>
        private gI achievementsCommand;
        /// <summary>
        /// Loaded in OnActivate and again whenever the nickname changes. The Get* methods hand out
        /// its lists directly, so MergeTempTriggered and other callers that add to them change what
        /// Save writes.
        /// </summary>
        private AchievementContainer container;
        /// <summary>
        /// Nickname the container was loaded for. PreUpdate compares it with the profile to detect
        /// a switch.
        /// </summary>
        private string currentNickname;
        /// <summary>
        /// Sum of rewards from RecordAchievement during one SetAchievements call. It is reset at
        /// the start of that call.
        /// </summary>
        private int pendingCredit;
        /// <summary>
        /// Logger.i() value at the last applied fetch, set to 0 on a profile switch. GetNextSibling
        /// measures the 600 refetch interval from it.
        /// </summary>
        private float lastFetchTime;
        /// <summary>
        /// True when AddSingletonChild found no ranks and queued a ProfileDialogRequest. A fetch is
        /// then held back until ranksReceived is also true.
        /// </summary>
        private bool ranksRequested;
        private bool ranksReceived;
        /// <summary>
        /// Count per achievement id of triggers while the player has social network type 2 and a
        /// non-empty social id. It is cleared on a profile switch.
        /// </summary>
        public Dictionary<int, int> SocialTriggerCounts = new Dictionary<int, int>();
        /// <summary>
        /// Achievement id mapped to the number of triggers not yet accepted by the server.
        /// CreateScriptProxy sends it, and GetChildrenOfType clears it after success or an
        /// invalid-credit reply.
        /// </summary>
        private Dictionary<int, int> pendingTriggered = new Dictionary<int, int>();
        /// <summary>
        /// Nicknames whose fetch succeeded during this session. Entries are only added, so a known
        /// nickname is refetched only when the interval expires.
        /// </summary>
        private List<string> fetchedNicknames = new List<string>();

        public AchievementManager()
        {
        }

        public virtual void OnAchievementTriggered(int q)
        {
            Logger.A(LogCat.ACHIEVEMENTS, "achievement triggered: " + q);
            // Partial progress stored for this id is dropped before the completion is counted.
            this.RemoveTriggeredProgress(q);
            int num = 1;
            // TryGetValue overwrites num, so a first trigger stores 1 and a second trigger raises
            // the stored 1 to 2.
            if (this.pendingTriggered.TryGetValue(q, out num))
            {
                this.pendingTriggered[q] = ++num;
            }
            else
            {
                this.pendingTriggered.Add(q, 1);
            }
            XmlProfile profile = SceneState.aM<ProfileStore>().GetCurrentProfile();
            XmlOfflineProfile offlineProfile = SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile();
            // flag is false when debug flag aaY is set. The test below therefore shows the
            // notification on every trigger in that mode; otherwise it shows only when the profile
            // has not recorded this id yet.
            bool flag = !Logger.A(DebugFlags.aaY);
            // This is read before AddTriggeredAchievement runs below. Moving that call earlier
            // would make every trigger look like a repeat and suppress the notification.
            bool flag2 = offlineProfile.Achievements.HasTriggeredAchievement(q);
            if ((!flag || (flag && !flag2)))
            {
                bool flag3 = (profile.Player.SocialNetworkType == 2) && !string.IsNullOrEmpty(profile.Player.SocialId);
                if (flag3)
                {
                    if (this.SocialTriggerCounts.TryGetValue(q, out num))
                    {
                        this.SocialTriggerCounts[q] = ++num;
                    }
                    else
                    {
                        this.SocialTriggerCounts.Add(q, 1);
                    }
                }
                StateNotificationPopup db = SceneState.aM<StateNotificationPopup>();
                db.TryEnqueueAchievement(new TriggeredAchievement(q, 1));
            }
            int credit;
            // The reward is looked up on every trigger, repeats included. The popup appears only
            // when GO.a returns more than 0.
            this.ShowGiftPopupWithReward(out credit, q, 0, -1);
            offlineProfile.Achievements.AddTriggeredAchievement(q);
            // Merging after the profile update makes the new id appear in the display list
            // straight away. Only ae() then persists the profile; container.Save is not called
            // here.
            this.MergeTempTriggered(offlineProfile);
            SceneState.aM<OfflineProfileStore>().ae();
        }

        public virtual void GetRoot()
        {
        }

        public int AddTriggeredProgress(int q, int r)
        {
            return SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.AddTriggeredProgress(q, r);
        }

        private void MergeTempTriggered(XmlOfflineProfile q)
        {
            // Ids present in the profile's temporary set but missing from the container's
            // triggered list are appended with a count of 1. The container list is changed in
            // place and is not saved here.
            HashSet<int> tempTriggeredAchievements = q.Achievements.GetTempTriggeredAchievements();
            if (tempTriggeredAchievements.Count > 0)
            {
                List<TriggeredAchievement> collection = this.GetTriggeredAchievements();
                foreach (int num2 in tempTriggeredAchievements)
                {
                    // The loop variable is copied so the lambda compares against this iteration's
                    // id.
                    int num3 = num2;
                    bool flag = collection.Any<TriggeredAchievement>(delegate (TriggeredAchievement m) {
                        return m.aJW == num3;
                    });
                    if (!flag)
                    {
                        TriggeredAchievement item = new TriggeredAchievement(num2, 1);
                        Logger.A(LogCat.ACHIEVEMENTS, "adding triggered achievement from profile for display: " + item.aJW + " " + item.aJw);
                        collection.Add(item);
                    }
                }
            }
            // GetRoot is an empty virtual hook here and runs after every merge, even when nothing
            // was added.
            this.GetRoot();
        }

        /// <summary>
        /// Decides whether a gI fetch is needed. The answer is always false for the default
        /// profile. It is true when nothing is encoded yet or this nickname has not been fetched
        /// this session. Otherwise it is true once 600 has passed on the Logger.i() clock, e.g.
        /// lastFetchTime 100 gives false at 650 and true at 700.
        /// </summary>
        public bool GetNextSibling()
        {
            string nickname = SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Nickname;
            bool flag = !SceneState.aM<ProfileStore>().GetCurrentProfile().IsDefaultProfile;
            if (!flag)
            {
                return false;
            }
            if ((SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.Encoded == null) || !this.fetchedNicknames.Contains(nickname))
            {
                Logger.A(LogCat.ACHIEVEMENTS, "achievements null or not retreived yet, get them");
                return true;
            }
            Logger.A(LogCat.ACHIEVEMENTS, "achievements not null, do not get them now");
            return ((Logger.i() - this.lastFetchTime) >= 600f);
        }

        /// <summary>
        /// Only the queue of unsent triggers is cleared; the stored lists and social counts stay.
        /// </summary>
        public void GetChildrenOfType()
        {
            Logger.A(LogCat.ACHIEVEMENTS, "Clearing achievements");
            this.pendingTriggered.Clear();
        }

        /// <summary>
        /// Returns the commands to run for the current player, or an empty list for the default
        /// profile. Both flags and the held fetch are reset first, so results from an earlier
        /// transfer cannot satisfy the new ranks wait.
        /// </summary>
        public List<GhostData> AddSingletonChild()
        {
            List<GhostData> list = new List<GhostData>();
            if (SceneState.aM<ProfileStore>().GetCurrentProfile().IsDefaultProfile)
            {
                return list;
            }
            this.ranksReceived = false;
            this.achievementsCommand = null;
            this.ranksRequested = SceneState.aM<CompetitionRanks>().GetRanks() == null;
            if (this.ranksRequested)
            {
                list.Add(new ProfileDialogRequest(this));
            }
            if (this.GetNextSibling())
            {
                string nickname = SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Nickname;
                list.Add(new gI(nickname));
            }
            return list;
        }

        /// <summary>
        /// Returns an Hb command that sends the queued triggers, or null. It needs a non-default
        /// profile, RaceState.GetChildrenOfType() true (more than 660 of countdown left), a
        /// non-empty queue and a start state above 0. The start state is passed to Hb as the
        /// credit.
        /// </summary>
        public GhostData CreateScriptProxy()
        {
            if (SceneState.aM<ProfileStore>().GetCurrentProfile().IsDefaultProfile)
            {
                return null;
            }
            if (!SceneState.aM<RaceState>().GetChildrenOfType())
            {
                Logger.A(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: credit is not valid, command not created");
                return null;
            }
            if (this.pendingTriggered.Count > 0)
            {
                int num = SceneState.aM<RaceState>().GetStartState();
                Logger.A(LogCat.ACHIEVEMENTS, "achievements available");
                if (num > 0)
                {
                    // The queue itself is handed to Hb. It is cleared only when
                    // HandleCommandResult sees success or invalid credit, so other failures leave
                    // it for a later attempt.
                    GhostData iy = new Hb(num, this.pendingTriggered);
                    Logger.A(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: Creating sendAchievements command with credit: " + num);
                    return iy;
                }
                Logger.A(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: credit is 0, command not created. Maybe next time...");
                return null;
            }
            Logger.A(LogCat.ACHIEVEMENTS, "no achievements to send");
            return null;
        }

        public int GetTriggeredProgress(int q)
        {
            return SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.GetTriggeredProgress(q);
        }

        public void RemoveTriggeredProgress(int q)
        {
            SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.RemoveTriggeredProgress(q);
        }

        /// <summary>
        /// True if the id is in the container's triggered list or already recorded in the offline
        /// profile.
        /// </summary>
        public bool GetChildAt(int q)
        {
            bool flag;
            bool flag2;
            flag = this.GetTriggeredAchievements().Find(delegate (TriggeredAchievement m) {
                return m.aJW == q;
            }) != null;
            if (flag)
            {
                return true;
            }
            flag2 = SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.HasTriggeredAchievement(q);
            return flag2;
        }

        public bool IsAlreadyRecorded(IAchievementData q)
        {
            // Collectibles need the same aJW, aJy and ajA as a stored entry whose aJw exceeds its
            // aJZ. Collectibles with aJy 0x36 never count as recorded.
            if (q is CollectibleAchievement)
            {
                CollectibleAchievement achievementToFind = q as CollectibleAchievement;
                bool flag = achievementToFind.aJy == 0x36;
                if (flag)
                {
                    return false;
                }
                return (this.GetCollectibles().Find(delegate (CollectibleAchievement m) {
                    return (((m.aJW == achievementToFind.aJW) && (m.aJy == achievementToFind.aJy)) && ((m.ajA == achievementToFind.ajA) && (m.aJw > m.aJZ)));
                }) != null);
            }
            // Any other kind matches by aJW alone against both the tournament list and the
            // triggered list.
            return ((this.GetTournamentAchievements().Find(m => m.aJW == q.aJW) != null) || (this.GetTriggeredAchievements().Find(c => c.aJW == q.aJW) != null));
        }

        public void HandleCommandResult(StateNetworkTransfer q)
        {
            // An aborted transfer changes nothing, so the queue and the held fetch stay as they
            // were.
            if (!q.GetIsAborted())
            {
                Hb local = q.GetChildrenOfType<Hb>();
                if (local != null)
                {
                    // A failed send with any other error keeps the queue so a later
                    // CreateScriptProxy resends it.
                    if (!local.E())
                    {
                        Logger.A(LogCat.ACHIEVEMENTS, "sendachivements successful");
                        this.GetChildrenOfType();
                    }
                    else if (local.a() == GhostData.ErrorCodes.ERROR_INVALIDCREDIT)
                    {
                        Logger.A(LogCat.ACHIEVEMENTS, "achievements had invalid credit");
                        this.GetChildrenOfType();
                    }
                }
                // gI is read before the ranks reply. When both come in one transfer, the fetch is
                // held at the ranksReceived check and then applied once below.
                this.achievementsCommand = q.GetChildrenOfType<gI>();
                if ((this.achievementsCommand != null) && !this.achievementsCommand.E())
                {
                    this.fetchedNicknames.Add(this.achievementsCommand.aJT);
                    if (this.ranksRequested)
                    {
                        // If ranks are still outstanding, the result stays in achievementsCommand
                        // until a ProfileDialogRequest arrives.
                        if (this.ranksReceived)
                        {
                            this.SetAchievements(this.achievementsCommand.aJU, this.achievementsCommand.aJt, this.achievementsCommand.aJs);
                        }
                    }
                    else
                    {
                        this.SetAchievements(this.achievementsCommand.aJU, this.achievementsCommand.aJt, this.achievementsCommand.aJs);
                    }
                }
                ProfileDialogRequest local2 = q.GetChildrenOfType<ProfileDialogRequest>();
                if (local2 != null)
                {
                    this.ranksReceived = true;
                    SceneState.aM<CompetitionRanks>().SetRanks(local2.aKr);
                    // SetAchievements nulls achievementsCommand, so a fetch already applied above
                    // is not applied a second time here.
                    if (this.achievementsCommand != null)
                    {
                        this.SetAchievements(this.achievementsCommand.aJU, this.achievementsCommand.aJt, this.achievementsCommand.aJs);
                    }
                }
            }
        }

        /// <summary>
        /// The Process calls compare incoming entries with the container's old lists, so they must
        /// run before those lists are replaced below. Otherwise nothing would be treated as new and
        /// no credit would be granted.
        /// </summary>
        private void SetAchievements(List<TriggeredAchievement> q, List<TournamentMedal> r, List<CollectibleAchievement> s)
        {
            this.achievementsCommand = null;
            this.pendingCredit = 0;
            this.ProcessTournamentMedals(r);
            this.ProcessCollectibles(s);
            if (this.pendingCredit > 0)
            {
                // All credit from one fetch is shown in a single gift popup instead of one popup
                // per achievement.
                this.CreateGiftPopup(this.pendingCredit);
            }
            this.container.TriggeredAchievements = q;
            this.container.TournamentAchievements = r;
            this.container.CollectibleAchievements = s;
            XmlOfflineProfile offlineProfile;
            offlineProfile = SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile();
            // Profile-only triggered ids are re-added after the server's list replaces the old
            // one, then the container is saved.
            this.MergeTempTriggered(offlineProfile);
            this.lastFetchTime = Logger.i();
            this.container.Save();
            Logger.A(LogCat.ACHIEVEMENTS, string.Concat(new object[] { "SetAchievements: player = ", SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Nickname, " timestamp: ", this.lastFetchTime }));
            ControlNode.RaiseRootEvent(new AchievementsUpdatedEvent(), true);
        }

        /// <summary>
        /// A null list is ignored. Without stored collectibles, every entry except aJy 0x36 counts
        /// as new. Otherwise new means not contained in the stored list and aJy not 0x36.
        /// </summary>
        private void ProcessCollectibles(List<CollectibleAchievement> q)
        {
            if (q != null)
            {
                List<CollectibleAchievement> item;
                if (this.container.CollectibleAchievements == null)
                {
                    Logger.A("AchievementContainer.CollectibleAchievements == null");
                    List<CollectibleAchievement> source = q;
                    item = source.FindAll(m => m.aJy != 0x36);
                }
                else
                {
                    item = q.FindAll(m => ((!this.container.CollectibleAchievements.Contains(m) && (m.aJy != 0x36)) ? true : false));
                    foreach (CollectibleAchievement local in q)
                    {
                        CollectibleAchievement local2 = local;
                        CollectibleAchievement local3 = this.container.CollectibleAchievements.Find(n => n.Equals(local2));
                        if (local3 != null)
                        {
                            // An entry equal to a stored one is recorded again only when its aJy
                            // is higher, e.g. stored 2 and incoming 3, or when the stored aJy is
                            // 0x36 and the incoming one is not. Stored 3 and incoming 3 is
                            // skipped.
                            if ((local2.aJy <= local3.aJy) && ((local3.aJy != 0x36) || (local2.aJy == 0x36)))
                            {
                                continue;
                            }
                            item.Add(local2);
                        }
                    }
                }
                foreach (CollectibleAchievement local4 in item)
                {
                    this.RecordAchievement(local4);
                }
            }
        }

        private void ProcessTournamentMedals(List<TournamentMedal> q)
        {
            if (q != null)
            {
                List<TournamentMedal> list;
                if (this.container.TournamentAchievements == null)
                {
                    Logger.A("AchievementContainer.TournamentAchievements == null");
                    list = q;
                }
                else
                {
                    // New medals are those not found by Contains in the stored list. A null stored
                    // list makes every incoming medal new.
                    list = q.FindAll(m => !this.container.TournamentAchievements.Contains(m));
                }
                foreach (TournamentMedal local in list)
                {
                    this.RecordAchievement(local);
                }
            }
        }

        /// <summary>
        /// Builds a popup whose title has %x% replaced by the amount formatted through GO.A. It
        /// returns null and enqueues nothing when the amount is 0 or negative.
        /// </summary>
        protected virtual StateNotificationPopup.NotificationItem CreateGiftPopup(int q)
        {
            StateNotificationPopup db;
            db = SceneState.aM<StateNotificationPopup>();
            if (q > 0)
            {
                StateNotificationPopup.NotificationItem local = new StateNotificationPopup.NotificationItem();
                local.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftAchievement");
                local.Title = local.Title.Replace("%x%", SceneState.aM<GO>().A(q, false));
                local.Description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftAchievement");
                local.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftAchievement");
                db.Enqueue(local);
                return local;
            }
            return null;
        }

        protected virtual StateNotificationPopup.NotificationItem ShowGiftPopupWithReward(out int credit, int achivementId, int comment, int gameModeId = -1)
        {
            StateNotificationPopup db;
            db = SceneState.aM<StateNotificationPopup>();
            // credit is set from GO.a even when no popup is shown, so callers get 0 or a negative
            // value in that case.
            credit = SceneState.aM<GO>().a(achivementId, comment, gameModeId);
            if (credit > 0)
            {
                StateNotificationPopup.NotificationItem local = new StateNotificationPopup.NotificationItem();
                local.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftAchievement");
                local.Title = local.Title.Replace("%x%", SceneState.aM<GO>().A(credit, false));
                local.Description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftAchievement");
                local.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftAchievement");
                db.Enqueue(local);
                return local;
            }
            return null;
        }

        protected virtual StateNotificationPopup.NotificationItem RecordAchievement(IAchievementData q)
        {
            StateNotificationPopup db = SceneState.aM<StateNotificationPopup>();
            // The notification is queued whether or not credit is granted.
            StateNotificationPopup.NotificationItem ib = db.TryEnqueueAchievement(q);
            // Credit accumulates only after AchievementContainer.Save has set
            // ReceivedAchievements. Achievements recorded before that give notifications but no
            // reward.
            if (SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().ReceivedAchievements)
            {
                if (q is CollectibleAchievement)
                {
                    CollectibleAchievement local2 = q as CollectibleAchievement;
                    this.pendingCredit += SceneState.aM<GO>().a(local2.aJW, local2.aJy, local2.ajA);
                }
                else if (q is TournamentMedal)
                {
                    TournamentMedal local3 = q as TournamentMedal;
                    // Medals are priced with 0 in place of a collectible's aJy and with the
                    // medal's aJX as the third argument.
                    this.pendingCredit += SceneState.aM<GO>().a(local3.aJW, 0, local3.aJX);
                }
            }
            else
            {
                Logger.A(LogCat.ACHIEVEMENTS, "32");
            }
            return ib;
        }

        public void PreUpdate()
        {
            // Runs only when the nickname differs from the one the container was loaded for.
            // Queued popups, unsent triggers and social counts of the old player are dropped
            // before the new player's data loads.
            if (SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Nickname != this.currentNickname)
            {
                SceneState.aM<StateNotificationPopup>().ClearQueue();
                this.GetChildrenOfType();
                this.SocialTriggerCounts.Clear();
                this.container = AchievementContainer.Load();
                this.currentNickname = SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Nickname;
                // The profile's triggered records are cleared and lastFetchTime is zeroed, so
                // GetNextSibling starts from a fresh timestamp for this player.
                SceneState.aM<OfflineProfileStore>().GetCurrentOfflineProfile().Achievements.ClearTriggered();
                this.lastFetchTime = 0f;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // container is null until this runs, so the Get* methods and SetAchievements depend on
            // activation first.
            this.container = AchievementContainer.Load();
            this.currentNickname = SceneState.aM<ProfileStore>().GetCurrentProfile().Player.Nickname;
        }

        public override void OnEvent(object q, ref bool r)
        {
            base.OnEvent(q, ref r);
            if (q is ProfileStore.ProfileChangedMessage)
            {
                // ProfileChangedMessage is the only event handled here; base handling runs first.
                this.PreUpdate();
            }
        }

        public List<CollectibleAchievement> GetCollectibles()
        {
            return this.container.CollectibleAchievements;
        }

        public List<TournamentMedal> GetTournamentAchievements()
        {
            return this.container.TournamentAchievements;
        }

        public List<TriggeredAchievement> GetTriggeredAchievements()
        {
            return this.container.TriggeredAchievements;
        }

        /// <summary>
        /// Empty marker raised at the root after SetAchievements has replaced and saved the lists.
        /// </summary>
        public class AchievementsUpdatedEvent
        {
            public AchievementsUpdatedEvent()
            {
            }
        }
    }
}
