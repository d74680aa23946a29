/*
 * Prepares a race by queuing network commands and then turns the replies into race state.
 * OnActivate resets the race manager's ghost entries, queues achievement, race-start, entry, ghost
 * and end commands, and opens the network transfer. When the transfer node is removed,
 * OnChildRemoved reads its replies in a fixed order: duel invitations, server time difference,
 * single ghosts, a multi-ghost set, and last the race entry. Only a transfer that is neither in
 * error nor aborted and that has a RaceResultEntry reply moves on to the racing state. Every other
 * path, including the removal of any other child, goes to the start menu.
 */
using System.Collections.Generic;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.RaceResults
{
    public class RaceEntryState : global::Startup.SceneState
    {
        /// <summary>
        /// Runs for every removed child. A node that is not a StateNetworkTransfer, or a transfer
        /// in error state, goes straight to OnFixedUpdate.
        /// </summary>
        public override void OnChildRemoved(global::Core.ControlNode q)
        {
            base.OnChildRemoved(q);
            var ioGameHud = q as global::App.Gameplay.StateNetworkTransfer;
            if ((ioGameHud != (global::App.Gameplay.StateNetworkTransfer)null) && !ioGameHud.GetIsErrorState())
            {
                // The race manager is fetched before the replies are read because each reply below
                // writes into it or into its ghost manager.
                var ghostMessageQueuePanel = TickGuarded<global::App.Hud.RaceManager>();
                // Achievement results are handed over even for an aborted transfer, because this
                // call comes before the abort check.
                TickGuarded<global::App.Gameplay.AchievementManager>().HandleCommandResult(ioGameHud);
                // An aborted transfer skips all reply handling and goes to the start menu.
                if (!ioGameHud.GetIsAborted())
                {
                    var challengePlayerResponse = ioGameHud.GetChildrenOfType<global::H.RaceStartedEvent>();
                    // Only a count above the stored PendingChallengeCount raises a popup, and the
                    // stored count is then raised to match. For example, a stored 2 and a reply of
                    // 3 enqueue one notification, and a later reply of 3 enqueues none. A lower
                    // count leaves the stored value unchanged.
                    if ((challengePlayerResponse != (global::H.RaceStartedEvent)null) && (challengePlayerResponse.alt > TickGuarded<global::App.FriendDuels.FriendDuelMenu>().PendingChallengeCount))
                    {
                        TickGuarded<global::App.FriendDuels.FriendDuelMenu>().PendingChallengeCount = challengePlayerResponse.alt;
                        var ad = new global::App.Gameplay.StateNotificationPopup.NotificationItem();
                        ad.Title = global::App2.StringTable.Translate("StateNotificationPopup.LabelTitle.DuelInvitation");
                        ad.Description = global::App2.StringTable.Translate("StateNotificationPopup.TextDesc.DuelInvitation");
                        // The %c% placeholder in the translated description is replaced by the
                        // invitation count.
                        ad.Description = ad.Description.Replace("%c%", challengePlayerResponse.alt.ToString());
                        ad.IconPath = global::App2.StringTable.Translate("StateNotificationPopup.IconPath.DuelInvitation");

                        TickGuarded<global::App.Gameplay.StateNotificationPopup>().Enqueue(ad);
                    }

                    global::Client.RaceEndedEvent replayRequest = ioGameHud.GetChildrenOfType<global::Client.RaceEndedEvent>();
                    if (replayRequest != null)
                    {
                        // DateTime ticks are 100 nanoseconds, so dividing by 10000 gives
                        // milliseconds: a difference of 25,000,000 ticks becomes 2500.
                        long time = (System.DateTime.Now.Ticks - replayRequest.akC.Ticks)/10000; //ticks are 100 nanoseconds
                        TickGuarded<global::App.HealthEconomy>().SetServerTimeDiff(time);
                    }

                    // Each Ghost reply adds its entry. SetStartState and initialState are
                    // overwritten on every pass, so with several replies the last item's ajF is
                    // what remains.
                    List<global::Client.Ghost> ghostDatas = ioGameHud.AddSingletonChild<global::Client.Ghost>();
                    foreach (var ghostData in ghostDatas)
                    {
						ghostMessageQueuePanel.ghostManager.AddEntry( ghostData.ajE );
                        ghostMessageQueuePanel.SetStartState( ghostData.ajF );
                        ghostMessageQueuePanel.initialState = ghostData.ajF;
                    }

                    // This is checked after the single ghosts, so a MultiGhostEntry reply replaces
                    // every entry the loop above added.
                    global::Client.MultiGhostEntry multiGhostData = ioGameHud.GetChildrenOfType<global::Client.MultiGhostEntry>();
                    if (multiGhostData != null)
                    {
						ghostMessageQueuePanel.ghostManager.ReplaceEntries( multiGhostData.aKF );
						ghostMessageQueuePanel.SetStartState(multiGhostData.aKf);
						ghostMessageQueuePanel.initialState = multiGhostData.aKf;
                    }

                    // Only this reply starts the countdown and switches to the racing state. The
                    // early return keeps OnFixedUpdate from also switching to the start menu.
                    global::Client.RaceResultEntry levelUnlock = ioGameHud.GetChildrenOfType<global::Client.RaceResultEntry>();
                    if (levelUnlock != null)
                    {
                        ghostMessageQueuePanel.StartCountdown(levelUnlock.akH, levelUnlock.akh);
                        GetLoadingPhase();
                        return;
                    }
                }
            }
            // Reached for a non-transfer child, a transfer in error, an aborted transfer, or a
            // transfer without a RaceResultEntry reply.
            OnFixedUpdate();
        }

        /// <summary>
        /// Resets the ghost manager, then queues commands on the network transfer in the order
        /// their replies are read in OnChildRemoved. The race type from GetNextSibling picks the
        /// command set. QUALIFYING uses Position, Weather and RaceGameMode, and the two tournament
        /// types use StartPosition and a private flag. Any other type queues only the achievement
        /// and RaceStartedEvent commands.
        /// </summary>
        protected virtual void BuildRaceEntries()
        {
            var ghostMessageQueuePanel = TickGuarded<global::App.Hud.RaceManager>();
            // IsFinished and the entries are cleared first, so ghost replies to this request start
            // from an empty list.
            ghostMessageQueuePanel.ghostManager.IsFinished = false;
			ghostMessageQueuePanel.ghostManager.ReplaceEntries( null );

            var settings = (XmlGameUserConfig) TickGuarded<global::App.Gameplay.UserConfigStore>().GetConfig();

            // An achievement proxy is queued only when one is returned, and pending items are
            // passed to the transfer's OnChildRemoved only when the list is not empty.
            var endingGhost = TickGuarded<global::App.Gameplay.AchievementManager>().CreateScriptProxy();
            if (endingGhost != null)
            {
                TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(endingGhost);
            }
            var rest = TickGuarded<global::App.Gameplay.AchievementManager>().AddSingletonChild();
            if (rest.Count > 0)
            {
                TickGuarded<global::App.Gameplay.StateNetworkTransfer>().OnChildRemoved(rest);
            }

            // RaceStartedEvent is queued for every race type; its reply carries the invitation
            // count that OnChildRemoved checks.
            TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::H.RaceStartedEvent(this));

            if (ghostMessageQueuePanel.GetNextSibling() == Magic.Game.Common.User.RaceType.QUALIFYING)
            {
                global::App.Gameplay.StateNetworkTransfer networkTransfer = TickGuarded<global::App.Gameplay.StateNetworkTransfer>();
                networkTransfer.AddCommand(new global::Client.RaceResultEntry(null,
                                 ghostMessageQueuePanel.Position,
                                 (int)ghostMessageQueuePanel.Weather,
                                 ghostMessageQueuePanel.RaceGameMode));
                // With multi-ghost off, one Ghost command uses the race manager's own GhostMode
                // and GhostParam. In manual multi-ghost mode, one NAME-mode Ghost command is sent
                // per configured ghost of the matching type. Automatic mode sends a single
                // MultiGhostEntry with RetryLimit, MaxGhosts and StartDelay.
                if (settings.MultiGhost)
                {
                    if (settings.MultiModeManual)
                    {
                        // If no configured ghost has the QUALIFYING type, FindAll returns an empty
                        // list and no Ghost command is queued.
                        List<XmlReplayGhost> queGhosts = settings.MultiGhosts.FindAll(q => q.GhostType == global::App.Gameplay.RaceState.GhostType.QUALIFYING);
                        foreach (var item in queGhosts)
                        {
                            networkTransfer.AddCommand(new global::Client.Ghost(null,
                                               global::Client.Ghost.GhostModes.NAME,
                                               item.Name,
                                               ghostMessageQueuePanel.Position,
                                               (int)ghostMessageQueuePanel.Weather,
                                               ghostMessageQueuePanel.RaceGameMode));
                        }
                    }
                    else
                    {
                        networkTransfer.AddCommand(new global::Client.MultiGhostEntry(null,
                                         ghostMessageQueuePanel.Position,
                                         (int)ghostMessageQueuePanel.Weather,
                                         ghostMessageQueuePanel.RetryLimit,
                                         ghostMessageQueuePanel.MaxGhosts,
                                         ghostMessageQueuePanel.StartDelay,
                                         ghostMessageQueuePanel.RaceGameMode));
                    }
                }
                else
                {
                    networkTransfer.AddCommand(new global::Client.Ghost(null,
                                     ghostMessageQueuePanel.GhostMode,
                                     ghostMessageQueuePanel.GhostParam,
                                     ghostMessageQueuePanel.Position,
                                     (int)ghostMessageQueuePanel.Weather,
                                     ghostMessageQueuePanel.RaceGameMode));
                }
                // RaceEndedEvent is queued last in this branch; its reply supplies the timestamp
                // used for the server time difference.
                networkTransfer.AddCommand(new global::Client.RaceEndedEvent(null));
            }
            else if (ghostMessageQueuePanel.GetNextSibling() == Magic.Game.Common.User.RaceType.TOURNAMENT ||
                     ghostMessageQueuePanel.GetNextSibling() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT)
            {
                // The private flag is computed once and passed to every command in this branch. In
                // manual multi-ghost mode it also selects PRIVATETOURNAMENT or TOURNAMENT ghosts.
                bool isPrivate = ghostMessageQueuePanel.GetNextSibling() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT;
                TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::Client.RaceResultEntry(null, ghostMessageQueuePanel.StartPosition, isPrivate));

                if (settings.MultiGhost)
                {
                    if (settings.MultiModeManual)
                    {
                        var tourGhosts = settings.MultiGhosts.FindAll(
                                                            q => q.GhostType ==
                                                            (isPrivate
                                                             ? global::App.Gameplay.RaceState.GhostType.PRIVATETOURNAMENT
                                                             : global::App.Gameplay.RaceState.GhostType.TOURNAMENT));
                        foreach (var item in tourGhosts)
                        {
                            TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::Client.Ghost(null,
                                                                      global::Client.Ghost.GhostModes.NAME,
                                                                      item.Name,
                                                                      ghostMessageQueuePanel.StartPosition,
                                                                      isPrivate));
                        }
                    }
                    else
                    {
                        TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::Client.MultiGhostEntry(null,
                                                                        ghostMessageQueuePanel.StartPosition,
                                                                        isPrivate,
                                                                        ghostMessageQueuePanel.RetryLimit,
                                                                        ghostMessageQueuePanel.MaxGhosts,
                                                                        ghostMessageQueuePanel.StartDelay));
                    }
                }
                else if (!settings.MultiGhost)
                {
                    TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::Client.Ghost(null,
                                                               ghostMessageQueuePanel.GhostMode,
                                                               ghostMessageQueuePanel.GhostParam,
                                                               ghostMessageQueuePanel.StartPosition,
                                                               isPrivate));
                }
                TickGuarded<global::App.Gameplay.StateNetworkTransfer>().AddCommand(new global::Client.RaceEndedEvent(null));
            }
        }


        /// <summary>
        /// The commands have to be queued before the transfer is opened with PreUpdate, so
        /// BuildRaceEntries runs first.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            BuildRaceEntries();
            PreUpdate<global::App.Gameplay.StateNetworkTransfer>();
        }

         /// <summary>
         /// Overridable target after a successful entry; the base version switches to
         /// RaceRacingState.
         /// </summary>
         protected virtual void GetLoadingPhase()
         {
            ChangeToState(TickGuarded<RaceRacingState>());
         }

         /// <summary>
         /// Overridable fallback target; the base version switches to RaceStartMenu.
         /// </summary>
         protected virtual void OnFixedUpdate()
         {
            ChangeToState(TickGuarded<RaceStartMenu>());
         }
    }
}
