/*
 * Sets up the game settings when the client starts and builds the version key from them, then
 * serves edition and track lookups to the network states. A() runs first: in a standalone build
 * without the aaR debug flag it fills WS from the platform plugin, or from command-line arguments
 * when "-magic" matches. With neither source, a build outside the editor quits. The command-line
 * path also turns on the override flag and stores the version hash, and BuildVersionKey reads both
 * later. SetEdition must run before GetTrackId, GetTrackName or any state that reads edition.Id.
 */
using System;
using System.Linq;

namespace Ads {
    /// <summary>
    /// game streaming data - network settings
    /// </summary>
    public class AppSettings
      : global::App.Configuration.AppConfig {
        /// <summary>
        /// Stays null until SetEdition finds the named edition, and becomes null again when a later
        /// name is undefined.
        /// </summary>
        public XmlAppEdition edition;
        /// <summary>
        /// Only read in standalone builds, where GetOverrideEnabled returns it as is.
        /// </summary>
        private bool overrideEnabled = false;
        private string versionHash;

        /// <summary>
        /// Gets a value indicating whether the updater settings are available to the game client.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool GetOverrideEnabled() {
            // Outside STANDALONE the result is true whatever was stored with SetOverrideEnabled.
            if (global::Core.Logger.I() != MagicPlatform.STANDALONE) {
                return true;
            }
            else {
                return this.overrideEnabled;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOverrideEnabled(bool q) {
            this.overrideEnabled = q;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string BuildVersionKey() {
            // The aaR debug flag comes before every platform check, so it always yields this fixed
            // key.
            if (global::Core.Logger.A(global::App2.DebugFlags.aaR)) {
                return "developer.1.developer";
            }
            if (global::Core.Logger.I() != MagicPlatform.STANDALONE) {
                // Outside standalone the key has three parts joined by dots: Wr, then the
                // UpdateManager's CurrentVersion(), then X().
                return Wr + "." + global::Startup.SceneState.TickGuarded<global::ClientUpdate.UpdateManager>().CurrentVersion() + "." + this.X();
            }
            // In standalone the hash is returned only once the override is on; it may still be
            // null if SetVersionHash was never called.
            if (!this.GetOverrideEnabled()) {
                return string.Empty;
            }
            return this.versionHash;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetVersionHash(string q) {
            // Calls outside STANDALONE are ignored and keep the earlier hash.
            if (global::Core.Logger.I() == MagicPlatform.STANDALONE) {
                this.versionHash = q;
            }
        }
        /// <summary>
        /// Fixes the settings in the client depending on environment
        /// </summary>
        public override void A() {
            // Only standalone builds without the aaR flag replace WS here; every other build goes
            // straight to base.A().
            if (global::Core.Logger.I() == MagicPlatform.STANDALONE && !global::Core.Logger.A(global::App2.DebugFlags.aaR)) {
                Startup.PluginState q_ = global::Startup.SceneState.TickGuarded<Startup.PluginState>();
                if (q_.platformPlugin != null) {
                    //New WatchdogProcess
                    global::Core.Logger.e("get watchdog info...");
                    // Each value is read by key from the plugin, and the edition value fills both
                    // PackageId and the one-element Editions array.
                    string r_ = q_.platformPlugin.a("game");
                    string s_ = q_.platformPlugin.a("edition");
                    string t_ = q_.platformPlugin.a("installation");
                    string u_ = q_.platformPlugin.a("language");
                    string v_ = q_.platformPlugin.a("testserver");
                    global::Core.Logger.e("watchdoginfo: gamid=" + r_ + " edition=" + s_ + " installationid:" + t_ + " language:" + u_ + " testserver:" + v_);
                    this.WS = new XmlGameSettings();
                    this.WS.PackageId = s_;
                    ((XmlGameSettings)(object)this.WS).GameId = r_;
                    this.WS.Editions = new string[] { s_ };
                    int w_;
                    // GsServer changes only when testserver holds an integer; an empty or
                    // non-numeric value leaves it as it was.
                    if (!string.IsNullOrEmpty(v_) && int.TryParse(v_, out w_)) {
                        global::Core.Logger.g().GsServer = w_;
                    }
                }
                else {
                    string x_ = global::Core.Logger.c("-magic");
                    byte[] y_ = new byte[] { 0x00, 0x00 };
                    // The command-line path is taken only when "-magic" is present and equals the
                    // value that Core.Logger.A returns for y_.
                    if (!string.IsNullOrEmpty(x_) && x_ == global::Core.Logger.A(y_)) {
                        // Old Updater compatiblity: read data from command-line
                        string z_ = global::Core.Logger.c("-edition");
                        string aa_ = global::Core.Logger.c("-game");
                        string ab_ = global::Core.Logger.c("-versionhash");
                        string ac_ = global::Core.Logger.c("-testserver");
                        this.WS = new XmlGameSettings();
                        this.WS.PackageId = z_;
                        ((XmlGameSettings)(object)this.WS).GameId = aa_;
                        this.WS.Editions = new string[] { z_ };
                        // Only this path turns the override on and stores "-versionhash", so in
                        // standalone BuildVersionKey returns that hash only after it.
                        global::Startup.SceneState.TickGuarded<AppSettings>().SetOverrideEnabled(true);
                        global::Startup.SceneState.TickGuarded<AppSettings>().SetVersionHash(ab_);
                        int ad_;
                        if (!string.IsNullOrEmpty(ac_) && int.TryParse(ac_, out ad_)) {
                            global::Core.Logger.g().GsServer = ad_;
                        }
                    }
                    else {
                        // With neither source, the client logs and asks to quit, though only
                        // outside the editor; Quit returns, so base.A() and the Wr assignment
                        // below still run.
                        global::Core.Logger.a("Please start the Application with the Updater. Exiting ...", null);
                        if (!UnityEngine.Application.isEditor) {
                            this.WS = new XmlGameSettings();
                            UnityEngine.Application.Quit();
                        }
                    }
                }
            }
            base.A();
            // Wr is taken from GameId after base.A() has run.
            this.Wr = ((XmlGameSettings)(object)this.WS).GameId;
        }
        /// <summary>
        /// Current track for numeric id.
        /// </summary>
        public int GetTrackId(string q) {
            // Returns the Id of the first track whose Name equals q. For example, with tracks
            // (1,"live") and (2,"beta"), "beta" gives 2 and "alpha" gives -1.
            foreach (XmlAppTrack r_ in this.edition.GetTracks().Where<XmlAppTrack>(delegate (XmlAppTrack s_) {
                return s_.Name == q;
            })) {
                return r_.Id;
            }
            return -1;
        }

        /// <summary>
        /// Current track name for numeric id.
        /// </summary>
        public string GetTrackName(int q) {
            // The reverse lookup: the Name of the first track with Id q, or an empty string when
            // none matches.
            foreach (XmlAppTrack r_ in this.edition.GetTracks().Where<XmlAppTrack>(delegate (XmlAppTrack s_) {
                return s_.Id == q;
            })) {
                return r_.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the edition section corresponding to the given edition name
        /// </summary>
        public void SetEdition(string q) {
            // An empty name, or a missing editions section, logs through AppContext.H and leaves
            // edition unchanged.
            if (string.IsNullOrEmpty(q)) {
                global::App2.AppContext.H("can not set empty edition");
                return;
            }
            XmlAppSectionEditions r_ = global::App.Configuration.AppConfigLoader.GetSection<XmlAppSectionEditions>();
            if (r_ == null) {
                global::App2.AppContext.H("could not obtain XmlAppSectionEditions");
                return;
            }
            // An undefined name sets edition to null and is logged but not rejected.
            this.edition = r_.GetEdition(q);
            if (this.edition == null) {
                global::App2.AppContext.H("Edition " + q + " specified in GameSettings for package " + Ws.TemplateId + " is not defined");
            }
        }
    }
}
