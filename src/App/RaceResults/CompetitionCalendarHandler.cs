/*
 * Requests the competition calendar for the configured edition when the state activates, and
 * handles the reply. If the reply carries a calendar, it derives the offset between local time and
 * server time. It then stores that offset, the seconds since the fetch and the server time in the
 * shared TrackActivationState, and passes the offset to HealthEconomy.
 */
using System;
using Ads;
using App.FriendDuels;
using Client;
using Core;
using Startup;

namespace App.RaceResults
{
    public class CompetitionCalendarHandler : NetworkCommandState
    {
        protected override void RunCommand(i.GhostData command)
        {
            // Any other command type is logged and reported as failed without touching scene
            // state.
            var calendarCommand = command as CommandGetCompetitionCalendar;
            if (calendarCommand == null)
            {
                Logger.Log("expected CommandGetCompetitionCalendar, received " + command);
                OnFailed();
                return;
            }
            if (calendarCommand.Calendar != null)
            {
                // Tick difference divided by ticks per millisecond; a local clock 2 seconds ahead
                // of ServerTime gives 20,000,000 ticks, which is 2000 ms.
                long elapsedMilliseconds = (DateTime.Now.Ticks - calendarCommand.ServerTime.Ticks) / TimeSpan.TicksPerMillisecond;
                SceneState.TickGuarded<TrackActivationState>().ElapsedMilliseconds = elapsedMilliseconds;
                SceneState.TickGuarded<TrackActivationState>().SecondsSinceCalendarFetch = calendarCommand.SecondsSinceFetch;
                SceneState.TickGuarded<TrackActivationState>().CompetitionDate = calendarCommand.ServerTime;
                SceneState.TickGuarded<HealthEconomy>().SetServerTimeDiff(elapsedMilliseconds);
            }
            OnFailed();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The edition id comes from AppSettings, so that setting must be loaded before this
            // state activates.
            AppSettings settings = SceneState.TickGuarded<AppSettings>();
            string editionId = settings.edition.Id;
            var calendarCommand = new CommandGetCompetitionCalendar(null, editionId);
            // The command is queued first, and ProcessQueue then sends it; the reply arrives later
            // through RunCommand.
            AddCommand(calendarCommand);
            ProcessQueue();
        }
    }
}
