/*
 * Sends a finished race to the server and routes on the reply. Activation builds the command batch
 * on the shared StateNetworkTransfer, calls PreUpdate for it, and clears the countdown and pending
 * ghosts. Which commands are added depends on whether the race is a qualifying, tournament or
 * private tournament race. When the transfer is removed as a child, its replies update duel
 * invitations, server time offset, rankings, ghosts, countdown and tournament data before the
 * result screen opens.
 */
namespace App.RaceResults
{
	using App.Achievements;
	using App.FriendDuels;
	using App.Gameplay;
	using App.Hud;
	using App2;
	using Client;
	using Core;
	using H;
	using i;
	using Startup;
	using System.Collections.Generic;

	public class RaceSubmitScreen : SceneState
	{
		/// <summary>
		/// Handles the end of the network transfer: a transfer that was not aborted has its replies
		/// applied before the result screen is shown, and any other case returns to the start menu.
		/// </summary>
		public override void OnChildRemoved(ControlNode node)
		{
			base.OnChildRemoved(node);
			StateNetworkTransfer transfer = node as StateNetworkTransfer;
			// A node that is not a transfer, or an aborted transfer, leads to the start menu.
			if (!(transfer == null) && !transfer.GetIsAborted())
			{
				RaceManager raceManager = TickGuarded<RaceManager>();
				RaceResultScreen resultScreen = TickGuarded<RaceResultScreen>();
				TickGuarded<AchievementManager>().HandleCommandResult(transfer);
				RaceStartedEvent raceStarted = transfer.GetChildrenOfType<RaceStartedEvent>();
				// Only an invitation count higher than the stored one raises a popup; storing it
				// keeps the same count from notifying twice.
				if (raceStarted != null && raceStarted.alt > TickGuarded<FriendDuelMenu>().PendingChallengeCount)
				{
					TickGuarded<FriendDuelMenu>().PendingChallengeCount = raceStarted.alt;
					StateNotificationPopup.NotificationItem item = new StateNotificationPopup.NotificationItem();
					item.Title = StringTable.Translate("StateNotificationPopup.LabelTitle.DuelInvitation");
					item.Description = StringTable.Translate("StateNotificationPopup.TextDesc.DuelInvitation");
					item.Description = item.Description.Replace("%c%", string.Empty + raceStarted.alt);
					item.IconPath = StringTable.Translate("StateNotificationPopup.IconPath.DuelInvitation");
					TickGuarded<StateNotificationPopup>().Enqueue(item);
				}
				RaceEndedEvent raceEnded = transfer.GetChildrenOfType<RaceEndedEvent>();
				if (raceEnded != null)
				{
					// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; a 2.5 s
					// gap of 25000000 ticks yields 2500.
					long ticks = (System.DateTime.Now.Ticks - raceEnded.akC.Ticks) / 10000;
					TickGuarded<HealthEconomy>().SetServerTimeDiff(ticks);
				}
				QualifyingEntry qualifying = transfer.GetChildrenOfType<QualifyingEntry>();
				if (qualifying != null)
				{
					resultScreen.FriendRanking = qualifying.ajK;
					resultScreen.GlobalRanking = qualifying.ajk;
				}
				// Checked after the qualifying reply, so a private tournament result overwrites
				// both rankings with its single value.
				PrivateTournamentResult privateResult = transfer.GetChildrenOfType<PrivateTournamentResult>();
				if (privateResult != null)
				{
					resultScreen.FriendRanking = privateResult.aKi;
					resultScreen.GlobalRanking = privateResult.aKi;
				}
				// Each returned ghost is queued, and initialState ends up holding the last ghost's
				// value.
				List<Ghost> ghosts = transfer.AddSingletonChild<Ghost>();
				foreach (Ghost ghost in ghosts)
				{
					raceManager.ghostManager.QueuePending(ghost.ajE);
					raceManager.initialState = ghost.ajF;
				}
				MultiGhostEntry multiGhost = transfer.GetChildrenOfType<MultiGhostEntry>();
				// SetPending replaces the pending set, and this initialState overrides any set by
				// single ghosts above.
				if (multiGhost != null)
				{
					raceManager.ghostManager.SetPending(multiGhost.aKF);
					raceManager.initialState = multiGhost.aKf;
				}
				RaceResultEntry resultEntry = transfer.GetChildrenOfType<RaceResultEntry>();
				if (resultEntry != null)
				{
					raceManager.StartCountdown(resultEntry.akH, resultEntry.akh);
				}
				// Tournament data is copied into the result screen before switching; both paths
				// open the same screen.
				TournamentEntry tournamentEntry = transfer.GetChildrenOfType<TournamentEntry>();
				if (tournamentEntry != null)
				{
					resultScreen.pendingTrackName = tournamentEntry.akT;
					resultScreen.errorMessages = tournamentEntry.akt;
					resultScreen.pendingWeather = tournamentEntry.aks;
					resultScreen.sharedRaceIds = tournamentEntry.akU;
					resultScreen.UnlockedIds = tournamentEntry.aku;
					base.ChangeToState(TickGuarded<RaceResultScreen>());
					return;
				}
				base.ChangeToState(TickGuarded<RaceResultScreen>());
				return;
			}
			else
			{
				base.ChangeToState(TickGuarded<RaceStartMenu>());
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();
			RaceManager raceManager = TickGuarded<RaceManager>();
			// Commands are queued before PreUpdate<StateNetworkTransfer> is called. The countdown
			// and pending ghosts are reset so that only values from the reply apply.
			this.SendRaceData();
			this.PreUpdate<StateNetworkTransfer>();
			raceManager.StartCountdown(0, 0f);
			raceManager.ghostManager.SetPending((List<Ghost.GhostEntryData>)null);
		}

		protected virtual void SendRaceData()
		{
			RaceManager raceManager = TickGuarded<RaceManager>();
			RaceRecord record = raceManager.GetWorld().ni.B();
			// A zero credit is only logged; the data is still sent.
			if (record.Credit == 0)
			{
				Core.Logger.a("Credit in race data is 0", (UnityEngine.Object)null);
			}
			TournamentEntry.TournamentEntryData entryData;
			entryData = new TournamentEntry.TournamentEntryData();
			entryData.akV = record.Credit;
			entryData.akv = record.CreateSerializedString();
			// With debug flag aaq set outside time-attack mode, 3600000 is added to the submitted
			// checkpoint total.
			int penalty = (raceManager.RaceGameMode != Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK && Core.Logger.A(DebugFlags.aaq)) ? 3600000 : 0;
			entryData.aLA = record.GetCheckpointTotal() + penalty;
			RiderAppearance appearance = (object)record.Physics as RiderAppearance;
			entryData.akW = appearance.Bike.Index;
			Core.Logger.A(LogCat.GAMEPLAY, "send game with bikeIndex: " + appearance.Bike.Index);
			XmlGameEdition xmlGameEdition = (XmlGameEdition)TickGuarded<Ads.AppSettings>().edition;
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)TickGuarded<UserConfigStore>().GetConfig();
			// Location support is flagged on whenever the edition lists any locations.
			QualifyingEntry.EntryLocationFlag locationFlag = (xmlGameEdition.Locations.Length > 0) ? QualifyingEntry.EntryLocationFlag.ENABLED : QualifyingEntry.EntryLocationFlag.DISABLED;
			// Any pending achievement data is queued ahead of the race commands.
			GhostData pendingData = TickGuarded<AchievementManager>().CreateScriptProxy();
			if (pendingData != null)
			{
				TickGuarded<StateNetworkTransfer>().AddCommand(pendingData);
			}
			List<GhostData> pendingList = TickGuarded<AchievementManager>().AddSingletonChild();
			if (pendingList.Count > 0)
			{
				TickGuarded<StateNetworkTransfer>().OnChildRemoved(pendingList);
			}
			// Every race type sends RaceStartedEvent and an entry command: a private tournament
			// entry carrying the start position, or a plain tournament entry. Race types other
			// than the three handled below send nothing more.
			TickGuarded<StateNetworkTransfer>().AddCommand(new RaceStartedEvent(this));
			if (raceManager.GetNextSibling() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT)
			{
				TickGuarded<StateNetworkTransfer>().AddCommand(new PrivateTournamentEntry(null, entryData, raceManager.StartPosition));
			}
			else
			{
				TickGuarded<StateNetworkTransfer>().AddCommand(new TournamentEntry((SceneState)null, entryData));
			}
			// Qualifying races use Position, weather and game mode. They add a result entry, ghost
			// requests and a closing RaceEndedEvent.
			if (raceManager.GetNextSibling() == Magic.Game.Common.User.RaceType.QUALIFYING)
			{
				TickGuarded<StateNetworkTransfer>().AddCommand(new QualifyingEntry((SceneState)null, raceManager.Position, (int)raceManager.Weather, raceManager.GetLapLimit(), raceManager.RaceGameMode, locationFlag));
				TickGuarded<StateNetworkTransfer>().AddCommand(new RaceResultEntry((SceneState)null, raceManager.Position, (int)raceManager.Weather, raceManager.RaceGameMode));
				// Manual multi-ghost mode requests each configured ghost of the matching type by
				// name. Automatic mode sends one MultiGhostEntry with retry, count and delay
				// limits, and single-ghost mode sends one Ghost with the manager's mode and
				// parameter.
				if (xmlGameUserConfig.MultiGhost)
				{
					if (xmlGameUserConfig.MultiModeManual)
					{
						List<XmlReplayGhost> qualifyingGhosts = xmlGameUserConfig.MultiGhosts.FindAll((XmlReplayGhost replayGhost) => replayGhost.GhostType == RaceState.GhostType.QUALIFYING);
						foreach (XmlReplayGhost current in qualifyingGhosts)
						{
							TickGuarded<StateNetworkTransfer>().AddCommand(new Ghost((SceneState)null, Ghost.GhostModes.NAME, current.Name, raceManager.Position, (int)raceManager.Weather, raceManager.RaceGameMode));
						}
					}
					else
					{
						TickGuarded<StateNetworkTransfer>().AddCommand(new MultiGhostEntry((SceneState)null, raceManager.Position, (int)raceManager.Weather, raceManager.RetryLimit, raceManager.MaxGhosts, raceManager.StartDelay, raceManager.RaceGameMode));
					}
				}
				else
				{
					TickGuarded<StateNetworkTransfer>().AddCommand(new Ghost((SceneState)null, raceManager.GhostMode, raceManager.GhostParam, raceManager.Position, (int)raceManager.Weather, raceManager.RaceGameMode));
				}
				TickGuarded<StateNetworkTransfer>().AddCommand(new RaceEndedEvent(null));
				return;
			}
			// Tournament races follow the same sequence, keyed by StartPosition and a private
			// flag. Private races use a PrivateTournamentResult and other tournaments a
			// QualifyingEntry.
			if (raceManager.GetNextSibling() == Magic.Game.Common.User.RaceType.TOURNAMENT || raceManager.GetNextSibling() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT)
			{
				bool isPrivate = raceManager.GetNextSibling() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT;
				if (isPrivate)
				{
					TickGuarded<StateNetworkTransfer>().AddCommand(new PrivateTournamentResult(null, raceManager.StartPosition, raceManager.GetLapLimit()));
				}
				else
				{
					TickGuarded<StateNetworkTransfer>().AddCommand(new QualifyingEntry((SceneState)null, raceManager.StartPosition, raceManager.GetLapLimit(), locationFlag));
				}
				TickGuarded<StateNetworkTransfer>().AddCommand(new RaceResultEntry((SceneState)null, raceManager.StartPosition, isPrivate));
				if (xmlGameUserConfig.MultiGhost)
				{
					if (xmlGameUserConfig.MultiModeManual)
					{
						// Manual ghosts are filtered by the ghost type that matches the tournament
						// kind.
						RaceState.GhostType ghostType = isPrivate ? RaceState.GhostType.PRIVATETOURNAMENT : RaceState.GhostType.TOURNAMENT;
						List<XmlReplayGhost> tournamentGhosts = xmlGameUserConfig.MultiGhosts.FindAll((XmlReplayGhost replayGhost) => replayGhost.GhostType == ghostType);
						foreach (XmlReplayGhost current in tournamentGhosts)
						{
							TickGuarded<StateNetworkTransfer>().AddCommand(new Ghost((SceneState)null, Ghost.GhostModes.NAME, current.Name, raceManager.StartPosition, isPrivate));
						}
					}
					else
					{
						TickGuarded<StateNetworkTransfer>().AddCommand(new MultiGhostEntry((SceneState)null, raceManager.StartPosition, isPrivate, raceManager.RetryLimit, raceManager.MaxGhosts, raceManager.StartDelay));
					}
				}
				else
				{
					TickGuarded<StateNetworkTransfer>().AddCommand(new Ghost((SceneState)null, raceManager.GhostMode, raceManager.GhostParam, raceManager.StartPosition, isPrivate));
				}
				TickGuarded<StateNetworkTransfer>().AddCommand(new RaceEndedEvent(null));
				return;
			}
		}
	}
}
