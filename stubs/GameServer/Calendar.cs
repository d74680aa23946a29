// Stands in for the game's server: the competition calendar (track activation) computed from the server's tracks, tournament info and the server time.
using System;
using System.Globalization;
using System.Text;

namespace GameServer {
    public class Calendar {
        private const long Hour = 3600000L;
        private const long Day = 24 * Hour;
        /// <summary>Magic.Game.Common.User.Weather.DEFAULT.</summary>
        private const int DefaultWeather = 1;
        private readonly Server server;

        public Calendar(Server l) {
            server = l;
            server.On("competitioncalendar", CompetitionCalendar, false);
            server.On("activatetracks", CompetitionCalendar, false);
            server.On("servertime", ServerTime, false);
            server.On("tournamentinfo", TournamentInfo, true);
        }

        /// <summary>
        /// Competition number i (from 1) runs on the i-th track for a day; the first began an hour
        /// ago, each next one starts when the one before ends.
        /// </summary>
        private void Period(int number, long now, out long start, out long end) {
            long hour = now - now % Hour;
            start = hour - Hour + (number - 1) * Day;
            end = start + Day;
        }

        /// <summary>
        /// The calendar as XmlTrackActivator XML, base64 encoded.
        /// </summary>
        public string CalendarText(long now) {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><XmlTrackActivator><Tracks>");
            for (int i = 0; i < server.Tracks.Length; i++) {
                long start, end;
                Period(i + 1, now, out start, out end);
                xml.Append("<XmlTrackActivatorEntry>")
                    .Append("<Id>").Append(i + 1).Append("</Id>")
                    .Append("<TrackId>").Append(server.Tracks[i]).Append("</TrackId>")
                    .Append("<WeatherId>").Append(DefaultWeather).Append("</WeatherId>")
                    .Append("<QualificationThreshold>0</QualificationThreshold>")
                    .Append("<RaceClass>0</RaceClass>")
                    .Append("<StartTime>").Append(start.ToString(CultureInfo.InvariantCulture)).Append("</StartTime>")
                    .Append("<EndTime>").Append(end.ToString(CultureInfo.InvariantCulture)).Append("</EndTime>")
                    .Append("<IsQualifier>false</IsQualifier>")
                    .Append("<Enabled>true</Enabled>")
                    .Append("</XmlTrackActivatorEntry>");
            }
            xml.Append("</Tracks></XmlTrackActivator>");
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml.ToString()));
        }

        private void CompetitionCalendar(Call call, Reply reply) {
            long now = JsonFile.NowMs();
            reply.Add("calendar", CalendarText(now));
            reply.Add("servertime", now);
        }

        private void ServerTime(Call call, Reply reply) {
            reply.Add("servertime", JsonFile.NowMs());
        }

        /// <summary>
        /// (tournament id, 0 when it runs now else 1, weather): a tournament the calendar lists runs
        /// in its period; one it does not list is always open.
        /// </summary>
        private void TournamentInfo(Call call, Reply reply) {
            int id = call.Int("tournamentid");
            int closed = 0;
            if (id >= 1 && id <= server.Tracks.Length) {
                long now = JsonFile.NowMs();
                long start, end;
                Period(id, now, out start, out end);
                closed = now >= start && now < end ? 0 : 1;
            }
            reply.Add("tournament", Tuples.Make(id, closed, DefaultWeather));
        }
    }
}
