/*
 * Holds two menu states used around track activation. EditionChooserState refuses to open when the
 * settings list more than one edition. TrackActivationState reports whether a track's qualifier is
 * active. On activation it either answers from calendar data stored by an earlier run, or queues a
 * gL command on StateNetworkTransfer and shows that transfer. When the transfer child is removed,
 * OnChildRemoved stores the returned data and calls ShowResult, which opens a MessageState or
 * ErrorScreen. Removing that message then removes the state itself.
 */
using System;

using Client;
using App;
using App.Configuration;
using App.States;
using App.Gameplay;
using Ads;
using App2;
using Core;
using i;
using UnityEngine;
using System.Globalization;
using Startup;
using Logger = Core.Logger;

namespace App.FriendDuels
{
    public class EditionChooserState : iD
    {
        public Magic.Gui.Unity.Controls.Button ButtonAt;
        public Magic.Gui.Unity.Controls.Button ButtonDe;

        public override void OnActivate()
        {
            string[] editions = SceneState.TickGuarded<AppSettings>().WS.Editions;
            // A null or single-entry edition list falls through to normal activation; with two or
            // more entries base.OnActivate is skipped and only a log line is written.
            if (editions != null && editions.Length > 1) {
                Logger.b(LogCat.DEFAULT, "Edition Chooser not supported");
                return;
            }
            base.OnActivate();
        }
    }
}

namespace App.FriendDuels
{
    public class TrackActivationState : SceneState
    {
        public enum ActivationResult
        {
            RESULT_TRACK_ACTIVE,
            RESULT_TRACK_INACTIVE,
            RESULT_UPDATE_FAILED,
            RESULT_CANCEL
        }

        public string TrackKey;
        public DateTime CompetitionDate;
        public double SecondsSinceCalendarFetch;
        /// <summary>
        /// Set to RESULT_CANCEL on each activation and replaced only by ShowResult or an aborted
        /// transfer, so a state closed any other way reports a cancel.
        /// </summary>
        public ActivationResult Result;
        public long ElapsedMilliseconds;

        public override void OnChildRemoved(ControlNode evt)
        {
            base.OnChildRemoved(evt);
            // Track activation has finished
            if (evt is MessageState || evt is ErrorScreen) {
                RemoveSelf();
                return;
            }

            StateNetworkTransfer r = evt as StateNetworkTransfer;
            if (r != null) {
                // An aborted transfer is treated here as a failed update.
                if (r.GetIsAborted()) {
                    Result = ActivationResult.RESULT_UPDATE_FAILED;
                    RemoveSelf();
                    return;
                }
                // When the transfer holds no gL child nothing happens here and the state stays
                // open.
                gL seasonsActiveProvider = ((StateNetworkTransfer)evt).GetChildrenOfType<gL>();
                if (seasonsActiveProvider != null) {
                    if (seasonsActiveProvider.ajb != null) {
                        // Local clock minus the returned time, in whole milliseconds: a returned
                        // time 2.5 s behind the local clock gives 2500. ShowResult adds this
                        // offset to the track start when it computes the countdown.
                        ElapsedMilliseconds = (System.DateTime.Now.Ticks - seasonsActiveProvider.ajB.Ticks) / TimeSpan.TicksPerMillisecond;
                        TickGuarded<HealthEconomy>().SetServerTimeDiff(ElapsedMilliseconds);

                        TickGuarded<UserConfigStore>().aE().TrackActivation.UpdateXml(seasonsActiveProvider.ajb);
                        CompetitionDate = seasonsActiveProvider.ajB;
                        // A positive value stored here lets the next OnActivate answer without a
                        // network request.
                        SecondsSinceCalendarFetch = seasonsActiveProvider.ajC;
                    }
                    ShowResult();
                    return;
                }
            }
        }

        public override void OnDeactivate()
        {
            TickGuarded<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            KeepActive = true;

            TickGuarded<MenuBarManager>().ChangeToState(this);
            Result = ActivationResult.RESULT_CANCEL;

            // This shortcut uses data stored by a previous transfer. If the qualifier start lay in
            // the future relative to CompetitionDate, and no more time has passed than remained,
            // ShowResult runs at once. For example, 600 seconds remaining with diff 120 shows the
            // result directly. A diff of 700, or a start already reached, falls through to a new
            // request.
            if (SecondsSinceCalendarFetch > 0) {
                XmlTrackActivatorEntry track = FindQualifierTrack();
                if (track != null) {
                    // Whole seconds from the stored competition time to the track's local start;
                    // the int cast drops the fraction, so 30.7 becomes 30.
                    double seconds = (int)track.LocalStartDate.Subtract(CompetitionDate).TotalSeconds;
                    Logger.A(LogCat.TRACK_ACTIVATION, seconds + " seconds until the track gets activated");

                    // Wait for the activation
                    if (seconds > 0) {
                        Logger.A(LogCat.TRACK_ACTIVATION, "track is still not active");
                        double diff = Logger.i() - SecondsSinceCalendarFetch;
                        Logger.A(LogCat.TRACK_ACTIVATION, "it has been " + diff + " seconds since the last getCompetitionCalendar");
                        if (diff <= seconds) {
                            Logger.A(LogCat.TRACK_ACTIVATION, "show result directly");
                            ShowResult();
                            return;
                        }
                    }
                }
            }

            string edition = TickGuarded<AppSettings>().edition.Id;
            TickGuarded<StateNetworkTransfer>().AddCommand(new gL(null, edition));

            string msg = StringTable.Translate("StateGameMenuActivateTracks.Text.ActivatingTrack");
            msg = msg.Replace("%track%", StringTable.Translate(TrackKey));
            TickGuarded<StateNetworkTransfer>().PendingMessage = msg;
            this.PreUpdate<StateNetworkTransfer>();
        }

        private string FormatDate(DateTime date)
        {
            string language = TickGuarded<UserConfigStore>().aE().Language;
            string culture = TickGuarded<AppSettings>().edition.Culture;
            CultureInfo culturInfo = Locale.CreateCulture(culture, language);
            return date.ToString("g", culturInfo);
        }

        private XmlTrackActivatorEntry FindQualifierTrack()
        {
            // Returns the first entry that matches TrackKey's id and is marked as a qualifier, or
            // null when none does; the stored Tracks array has to be non-null.
            XmlTrackActivatorEntry[] entries = TickGuarded<UserConfigStore>().aE().TrackActivation.GetDecoded().Tracks;
            int id = TickGuarded<AppSettings>().GetTrackId(TrackKey);
            for (int i = 0; i < entries.Length; i++) {
                XmlTrackActivatorEntry track = entries[i];
                if (track.TrackId == id && track.IsQualifier) {
                    return track;
                }
            }
            return null;
        }

        private void ShowResult()
        {
            bool isActive = false;
            DateTime dateTime = DateTime.Now;
            bool hasCompetition = false;
            XmlTrackActivatorEntry track = FindQualifierTrack();
            if (track != null) {
                hasCompetition = true;
                isActive = track.IsEnabled;
                dateTime = track.LocalStartDate;
            }

            string k = "StateGameMenuActivateTracks.Text";
            // There are three outcomes: no qualifier entry gives ".ResultNoCompetition", an
            // enabled one gives ".ResultEnabled" and a disabled one gives ".ResultDisabled". Each
            // text then has %track% replaced by the translated track name.
            string msg = StringTable.Translate(k + (!hasCompetition ? ".ResultNoCompetition" : (isActive ? ".ResultEnabled" : ".ResultDisabled")));
            string trackname = StringTable.Translate(TrackKey);
            msg = msg.Replace("%track%", trackname);

            bool active = hasCompetition && isActive;
            if (hasCompetition && !isActive) {

                // For a disabled track, the time left is the start plus ElapsedMilliseconds, minus
                // now. With a start at 14:00, an offset of 0 and now at 12:30, diffTime is 1.5
                // hours; being under six hours, it shows as "01:30:00". A start six or more hours
                // ahead, or already passed, is shown as a formatted date instead.
                DateTime dt = dateTime.AddMilliseconds(ElapsedMilliseconds);
                long real_ticks = ((DateTime.Now.Ticks - dt.Ticks) / TimeSpan.TicksPerMillisecond);
                TimeSpan diffTime = TimeSpan.FromMilliseconds(real_ticks * -1);
                Logger.A(LogCat.TRACK_ACTIVATION, "diff to competition: " + diffTime.TotalSeconds);
                string timeStr;
                if (diffTime.TotalHours > 0 && diffTime.TotalHours < 6) {
                    timeStr = StringTable.Translate("StateGameMenuActivateTracks.Text.Span");
                    string ts = diffTime.Hours.ToString("00") + ":" + diffTime.Minutes.ToString("00") + ":" + diffTime.Seconds.ToString("00");
                    timeStr = timeStr.Replace("%timespan%", ts);
                } else {
                    timeStr = StringTable.Translate("StateGameMenuActivateTracks.Text.Date");
                    timeStr = timeStr.Replace("%date%", FormatDate(dateTime));
                }

                msg += " " + timeStr;
            }

            if (active) {
                // Only an enabled qualifier gets a MessageState; every other outcome uses
                // ErrorScreen, and removing either one closes this state through OnChildRemoved.
                this.PreUpdate<MessageState>().Text.A(msg);
            } else {
                this.PreUpdate<ErrorScreen>().Text.A(msg);
            }

            Result = isActive ? ActivationResult.RESULT_TRACK_ACTIVE : ActivationResult.RESULT_TRACK_INACTIVE;
        }
    }
}
