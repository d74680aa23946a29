/*
 * Keeps one XML settings object of type XmlType for the program, loaded when the state activates
 * and saved when it deactivates. It is stored in PlayerPrefs in a web player and in an .xml file
 * otherwise. GetConfig creates it on first use: a missing object is cloned from the
 * AppConfigLoader defaults, or else built empty. An object that was loaded gets its null fields
 * filled from those defaults on the first call, and is then saved. aE, ae and aF are other names
 * for GetConfig, SaveConfig and LoadConfig. DisableAutoLoad has to run before activation to stop
 * the load.
 */
using System;
using System.Reflection;

namespace Ads {
    /// <summary>
    /// Load or synchronize xml settings.
    /// </summary>
    /// <typeparam name="XmlType">The data type of the xml object.</typeparam>
    public class PersistentConfig<XmlType>
      : Startup.SceneState where XmlType : XmlSection, new() {
        /// <summary>
        /// The xml instance.
        /// </summary>
        protected XmlType config;

        /// <summary>
        /// Skip loading the instance from the user file.
        /// </summary>
        private bool autoLoadDisabled = false;

        /// <summary>
        /// statechanged flag
        /// </summary>
        private bool needsMerge = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentConfig{XmlType}"/> class.
        /// </summary>
        public PersistentConfig()
          : base() {
        }

        /// <summary>
        /// xml data
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public XmlType GetConfig() {
            // Nothing was loaded, because autoload was off, the file or key was absent, or the
            // stored data was another type, so the defaults are used and need no merge.
            if (this.config == null) {
                this.LoadDefault();
                if (this.config == null) {
                    global::Core.Logger.B(typeof(XmlType).Name + ": fallback to empty config");
                    this.config = new XmlType();
                }
                // needsMerge is only ever cleared, so each instance merges at most once.
                this.needsMerge = false;
            }
            else if (this.needsMerge) {
                // The flag is cleared before SaveConfig, because SaveConfig calls GetConfig again
                // and would otherwise merge and save a second time.
                this.needsMerge = false;
                PersistentConfig<XmlType>.MergeFields(this.config, global::App.Configuration.AppConfigLoader.GetSection<XmlType>());
                this.SaveConfig();
            }

            return this.config;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void OnChildRemoved(XmlType q) {
            // Replaces the object without touching needsMerge, so a non-null object set before the
            // first GetConfig is still merged with the defaults.
            this.config = q;
        }

        /// <summary>
        /// Removes the state from the stack.
        /// </summary>
        public override void OnDeactivate() {
            // Nothing is saved before InitState reports initDone; after it, AdManager data is
            // saved first, then this object.
            if (global::Startup.SceneState.TickGuarded<Startup.InitState>().initDone) {
                global::Startup.SceneState.TickGuarded<AdManager>().SaveStoredData(true);
                this.SaveConfig();
            }
            base.OnDeactivate();
        }

        /// <summary>
        /// Start state.
        /// </summary>
        public override void OnActivate() {
            base.OnActivate();
            this.LoadConfig();
        }

        /// <summary>
        /// Save the xml object.
        /// </summary>
        public void SaveConfig() {
            if (this.UsePlayerPrefs()) {
                this.SaveToPlayerPrefs();
            }
            else {
                // GetConfig may trigger the one-time merge, which saves once on its own before
                // this write.
                XmlTools.SaveXml(this.GetFilePath() + ".xml", this.GetConfig());
            }
        }

        /// <summary>
        /// The xml instance, under the name most callers use.
        /// </summary>
        public XmlType aE() {
            return this.GetConfig();
        }

        /// <summary>
        /// Save the xml object, under the name most callers use.
        /// </summary>
        public void ae() {
            this.SaveConfig();
        }

        /// <summary>
        /// Loads the xml object from the user file.
        /// </summary>
        public void aF() {
            this.LoadConfig();
        }

        /// <summary>
        /// Don't load instances from the user file.
        /// </summary>
        public void DisableAutoLoad() {
            this.autoLoadDisabled = true;
        }

        private static void MergeFields(object q, object r) {
            // Only objects of exactly the same runtime type are merged; a null on either side or a
            // type mismatch changes nothing.
            if (q == null || r == null || q.GetType() != r.GetType()) {
                return;
            }
            // DeclaredOnly leaves out public fields inherited from base classes.
            BindingFlags s_ = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
            FieldInfo[] t_ = q.GetType().GetFields(s_);
            foreach (FieldInfo u_ in t_) {
                if (u_.IsNotSerialized) {
                    continue;
                }
                object v_ = u_.GetValue(q);
                object w_ = u_.GetValue(r);
                // A null default never clears a loaded value.
                if (w_ == null) {
                    continue;
                }
                // Only fields that are null in the loaded object take the default. For example, a
                // loaded null Language with the default "en" becomes "en", and a loaded "de" stays
                // "de".
                if (v_ == null) {
                    u_.SetValue(q, w_);
                }
                else {
                    // Non-null values are recursed into; strings, boxed numbers and arrays have no
                    // public instance fields, so their loaded values are kept.
                    PersistentConfig<XmlType>.MergeFields(v_, w_);
                }
            }
        }

        private string GetFilePath() {
            // In the editor the path is just the type's XML name; elsewhere Core.Logger.c() and a
            // slash come before it, and callers append ".xml".
            return (UnityEngine.Application.isEditor ? string.Empty : global::Core.Logger.c() + "/") + XmlTools.GetXmlTypeName(typeof(XmlType));
        }

        private void LoadConfig() {
            // With autoload off, config stays as it is, so GetConfig falls back to the defaults.
            if (this.autoLoadDisabled) {
                return;
            }
            if (this.UsePlayerPrefs()) {
                this.LoadFromPlayerPrefs();
            }
            else {
                this.LoadFromFile();
            }
        }

        private void LoadDefault() {
            this.config = XmlTools.Clone<XmlType>(global::App.Configuration.AppConfigLoader.GetSection<XmlType>());
            if (this.config == null) {
                global::Core.Logger.a("Failed to load default config", null);
            }
        }

        private void LoadFromFile() {
            string q_ = this.GetFilePath() + ".xml";
            if (System.IO.File.Exists(q_)) {
                // A file of another type yields null through the cast, and GetConfig then uses the
                // defaults.
                this.config = XmlTools.LoadXml(q_, null, true) as XmlType;
            }
        }

        private void LoadFromPlayerPrefs() {
            // The PlayerPrefs key is the plain type name, not the XML type name that the file path
            // uses.
            string q_ = UnityEngine.PlayerPrefs.GetString(typeof(XmlType).Name, string.Empty);
            if (!string.IsNullOrEmpty(q_)) {
                this.config = XmlTools.LoadXmlFromString(q_, null, true, null) as XmlType;
            }
        }

        private void SaveToPlayerPrefs() {
            // A failed save is logged and not rethrown, so deactivation goes on.
            try {
                UnityEngine.PlayerPrefs.SetString(typeof(XmlType).Name, XmlTools.SaveXml(this.GetConfig()));
                UnityEngine.PlayerPrefs.Save();
            }
            catch (Exception q) {
                global::Core.Logger.A("Failed to save " + typeof(XmlType).Name + " to PlayerPrefs", q, null);
            }
        }

        private bool UsePlayerPrefs() {
            return UnityEngine.Application.isWebPlayer;
        }
    }
}
