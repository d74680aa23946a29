/*
 * Schedules a private tournament from a start time, a duration, a tournament id and optional
 * properties. ParseResponse succeeds when the response has no error.
 */
using System;
using i;
using Startup;

namespace Client
{
    public class CreatePrivateTournamentRequest : GhostData
    {
        /// <summary>
        /// Values are seconds, for example MIN_15 = 15 × 60 = 900, and are sent as plain ints.
        /// </summary>
        public enum Duration
        {
            MIN_15 = 900,
            MIN_30 = 1800,
            MIN_60 = 3600,
            MIN_120 = 7200,
            MIN_240 = 14400
        }

        public CreatePrivateTournamentRequest(SceneState l, DateTime m, Duration n, int o, string p) : base(l, "createprivatetournament")
        {
            // A DateTime of unspecified kind is treated as local time by ToUniversalTime. The
            // result is then turned into ms since the Unix epoch by dividing 100 ns ticks by
            // 10000.
            DateTime universalTime = m.ToUniversalTime();
            DateTime dateTime = new DateTime(1970, 1, 1);
            long l2 = (universalTime.Ticks - dateTime.Ticks) / 10000L;
            AddParameter("starttime", l2);
            AddParameter("duration", (int) n);
            AddParameter("tournamentid", o);
            if (!string.IsNullOrEmpty(p))
            {
                AddParameter("properties", p);
            }
        }

        public override bool ParseResponse()
        {
            return !HasError();
        }
    }
}
