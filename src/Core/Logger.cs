/*
 * Many differently named logging overloads funnel into one private Write, which formats an
 * optional category and exception message and sends the text to Unity's console as a normal line,
 * a warning or an error. Platform queries map UnityEngine.Application.platform onto MagicPlatform
 * or MagicBuildTarget, and most feature switches are derived from that one mapping. Game settings
 * and build settings are read once from XML text resources and cached in static fields, and debug
 * flags are looked up by number in the game settings' bool array. RegisterBuildResources should
 * run before Initialize, because Initialize copies a flag into IsDebug and does not refresh it
 * when the settings change later. The remaining helpers cover command-line arguments, real and
 * scaled time, persistent files, hashing, parsing, reflection and GameObject activation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using App2;
using Startup;
using UnityEngine;

/// <summary>
/// Categories a log line can be filed under.
/// </summary>
public enum LogCat {
    DEFAULT, STATE, GUI, HUD, GAMEPLAY, PHYSICS, ACHIEVEMENTS, IN_APP_PURCHASE, PLUGINS, DIGA,
    NETWORK, STREAMING, TRACK_ACTIVATION, WEB, BUILD
}

/// <summary>
/// The kind of device the game runs on.
/// </summary>
public enum MagicPlatform {
    STANDALONE, WEBPLAYER, MOBILE
}

/// <summary>
/// The build target of the running player.
/// </summary>
public enum MagicBuildTarget {
    /// <summary>
    /// PlatformFilter.Matches treats ActivePlatform (-1) in a list as matching any target, so it
    /// acts as a wildcard rather than a real build target.
    /// </summary>
    ActivePlatform = -1, Standalone = 0, StandaloneWindows = 5, StandaloneOSXIntel = 4, StandaloneLinux = 17,
    WebPlayer = 6, WebPlayerStreamed = 7, DashboardWidget = 8, iPhone = 9, PS3 = 10, XBOX360 = 11,
    Wii = 15, Android = 13, StandaloneBroadcom = 14, StandaloneGLESEmu = 16, NaCl = 18
}

namespace Core {
    /// <summary>
    /// Marks a gui field as used on the listed platforms only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    public class PlatformAttribute : Attribute {
        /// <summary>
        /// Holds exactly the array the constructor received; with no arguments it is an empty
        /// array, not null.
        /// </summary>
        public MagicPlatform[] yh;

        public PlatformAttribute(params MagicPlatform[] platforms) {
            this.yh = platforms;
        }
    }

    /// <summary>
    /// What a device that matches no known quality setting does.
    /// </summary>
    public enum UnknownPlatformBehaviour {
        /// <summary>
        /// GetPlatformBehaviour returns WARNING on mobile and IGNORE everywhere else.
        /// </summary>
        WARNING, IGNORE
    }

    /// <summary>
    /// Where the application runs.
    /// </summary>
    public enum AppPlatform {
        /// <summary>
        /// The only member; GetAppPlatform returns it on every platform.
        /// </summary>
        Default
    }

    /// <summary>
    /// Logging, platform queries, debug flags, files and time for the whole game.
    /// </summary>
    public static class Logger {
        /// <summary>
        /// Nothing here sets this field, so it keeps false unless other code assigns it.
        /// </summary>
        public static bool IsTestRun;
        /// <summary>
        /// Set by Initialize from the Cheats debug flag; it is a copy and does not follow later
        /// changes to the settings.
        /// </summary>
        public static bool IsDebug;

        /// <summary>
        /// Filled by RegisterBuildResources, or created empty by the first call to g(); once set it
        /// is never null again.
        /// </summary>
        private static XmlLocalSettingsApp gameSettings;
        /// <summary>
        /// Loaded lazily by H() on first use and kept for the whole run.
        /// </summary>
        private static XmlLocalSettingsDialogApp buildSettings;
        /// <summary>
        /// Written by SetPluginMode and read by L(); it defaults to false, so L() is true until
        /// plugin mode is set.
        /// </summary>
        private static bool pluginMode;
        /// <summary>
        /// Maps a loading step's name to the real time in seconds at which it was last recorded; a
        /// second record of the same name overwrites the first.
        /// </summary>
        private static readonly Dictionary<string, float> loadTimes = new Dictionary<string, float>();

        ///////////////////////////////////////////////////////////////////////////
        // logging

        private static void Write(string level, object category, string message, Exception exception) {
            // Example: category NETWORK and message "timeout" give "[NETWORK] timeout"; with a
            // null category the message is used unchanged.
            string text = category == null ? message : "[" + category + "] " + message;
            // Only the exception's Message is appended after a space; its type and stack trace are
            // not written.
            if (exception != null) {
                text += " " + exception.Message;
            }
            // Level strings are compared exactly, so any value other than "error" or "warning"
            // ends up as a normal log line.
            if (level == "error") {
                UnityEngine.Debug.LogError(text);
            } else if (level == "warning") {
                UnityEngine.Debug.LogWarning(text);
            } else {
                UnityEngine.Debug.Log(text);
            }
        }

        /// <summary>
        /// The overloads in this group all log at the normal level, and the category, when given,
        /// becomes the bracketed prefix.
        /// </summary>
        public static void Log(string q) { Write("log", null, q, null); }
        public static void Log(string q, UnityEngine.Object r) { Write("log", null, q, null); }
        public static void Log(LogCat q, string r) { Write("log", q, r, null); }
        public static void Log(LogCat q, string r, UnityEngine.Object s) { Write("log", q, r, null); }
        public static void Log(LogCat q, string r, Exception s, UnityEngine.Object t) { Write("log", q, r, s); }
        public static void Write(string q) { Write("log", null, q, null); }
        public static void e(string q) { Write("log", null, q, null); }
        public static void CONSOLE(string q) { Write("log", null, q, null); }
        public static void Debug(string q) { Write("log", null, q, null); }
        public static void Trace(string q) { Write("log", null, q, null); }
        public static void LogVerbose(string q) { Write("log", null, q, null); }
        public static void Verbose(LogCat q, string r, UnityEngine.Object s) { Write("log", q, r, null); }
        public static void LogDebug(string q) { Write("log", null, q, null); }
        public static void LogDebug(LogCat q, string r, UnityEngine.Object s = null) { Write("log", q, r, null); }
        public static void DEBUG(LogCat q, string r) { Write("log", q, r, null); }
        public static void L(LogCat q, string r) { Write("log", q, r, null); }
        public static void Info(LogCat q, string r, UnityEngine.Object s = null) { Write("log", q, r, null); }
        public static void LogInfo(LogCat q, string r) { Write("log", q, r, null); }
        public static void LogLine(LogCat q, string r, UnityEngine.Object s) { Write("log", q, r, null); }
        public static void A(LogCat q, string r) { Write("log", q, r, null); }
        /// <summary>
        /// Unlike the two-argument A(LogCat, string) above, this overload with an exception logs at
        /// error level and appends the exception's message.
        /// </summary>
        public static void A(LogCat q, string r, Exception s, UnityEngine.Object t = null) { Write("error", q, r, s); }
        public static void B(string q, UnityEngine.Object r = null) { Write("log", null, q, null); }
        public static void B(LogCat q, string r, UnityEngine.Object s = null) { Write("log", q, r, null); }

        /// <summary>
        /// Each overload in this group writes a Unity warning.
        /// </summary>
        public static void Warning(string q, UnityEngine.Object r = null) { Write("warning", null, q, null); }
        public static void Warning(LogCat q, string r, UnityEngine.Object s = null) { Write("warning", q, r, null); }
        public static void LogWarning(string q, UnityEngine.Object r = null) { Write("warning", null, q, null); }
        public static void LogWarning(LogCat q, string r, UnityEngine.Object s = null) { Write("warning", q, r, null); }
        public static void Warn(string q, UnityEngine.Object r) { Write("warning", null, q, null); }
        public static void a(string q, UnityEngine.Object r) { Write("warning", null, q, null); }
        public static void a(string q) { Write("warning", null, q, null); }
        public static void a(LogCat q, string r, UnityEngine.Object s = null) { Write("warning", q, r, null); }

        /// <summary>
        /// Each overload in this group writes a Unity error.
        /// </summary>
        public static void LogError(string q, UnityEngine.Object r = null) { Write("error", null, q, null); }
        public static void LogError(LogCat q, string r, UnityEngine.Object s = null) { Write("error", q, r, null); }
        public static void Error(string q, UnityEngine.Object r = null) { Write("error", null, q, null); }
        public static void Error(LogCat q, string r, UnityEngine.Object s = null) { Write("error", q, r, null); }
        public static void ERROR(string q) { Write("error", null, q, null); }
        public static void ERROR(LogCat q, string r) { Write("error", q, r, null); }
        public static void LogErrorLine(string q, UnityEngine.Object r) { Write("error", null, q, null); }
        public static void CriticalError(string q) { Write("error", null, q, null); }
        public static void b(string q, UnityEngine.Object r) { Write("error", null, q, null); }
        public static void b(LogCat q, string r, UnityEngine.Object s = null) { Write("error", q, r, null); }
        public static void A(string q) { Write("error", null, q, null); }
        public static void A(string q, Exception r, UnityEngine.Object s) { Write("error", null, q, r); }
        public static void LogException(string q, Exception r, UnityEngine.Object s) { Write("error", null, q, r); }
        /// <summary>
        /// The prefix is always added, so an empty message still yields "assertion failed: ".
        /// </summary>
        public static void LogAssert(string q) { Write("error", null, "assertion failed: " + q, null); }
        /// <summary>
        /// Environment.StackTrace is taken at this point, so the logged trace also includes this
        /// method's own frame, and it is written at the normal level, not as an error.
        /// </summary>
        public static void LogStackTrace() { Write("log", null, Environment.StackTrace, null); }

        /// <summary>
        /// Logs that a branch was reached that should never be.
        /// </summary>
        public static void j() { Write("error", null, "unexpected state", null); }
        public static void LogUnexpected() { j(); }

        /// <summary>
        /// Logs but does not throw, so execution carries on after a failed assertion.
        /// </summary>
        public static void Assert(bool q) {
            if (!q) {
                LogAssert(string.Empty);
            }
        }
        public static void Assert(bool q, string r) {
            if (!q) {
                LogAssert(r);
            }
        }
        public static void A(bool q) { Assert(q); }
        public static void A(bool q, string r) { Assert(q, r); }

        /// <summary>
        /// Records the time a loading step named q took until now.
        /// </summary>
        public static void A(string q, bool r) {
            // Stores the time since startup, not the length of the step; GetLoadTime later returns
            // this same absolute value.
            loadTimes[q] = GetRealTime();
            // Example: step "track" with r true at 12.3 s logs "[STREAMING] track loaded after
            // 12.30s"; with r false the text reads "loading at" instead.
            Write("log", LogCat.STREAMING, q + (r ? " loaded after " : " loading at ") + loadTimes[q].ToString("0.00") + "s", null);
        }

        public static float GetLoadTime(string q) {
            float time;
            // Returns -1 for a step that was never recorded, which no real time since startup can
            // equal.
            return loadTimes.TryGetValue(q, out time) ? time : -1f;
        }

        /// <summary>
        /// Hidden strings stay hidden: their bytes are handed back unread.
        /// </summary>
        public static string A(byte[] q) {
            return Convert.ToBase64String(q);
        }

        ///////////////////////////////////////////////////////////////////////////
        // platform

        public static MagicPlatform I() {
            // Android and iPhone count as MOBILE, the two web players as WEBPLAYER, and everything
            // else, including the editors, as STANDALONE.
            switch (UnityEngine.Application.platform) {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                    return MagicPlatform.MOBILE;
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.OSXWebPlayer:
                    return MagicPlatform.WEBPLAYER;
                default:
                    return MagicPlatform.STANDALONE;
            }
        }
        public static MagicPlatform GetPlatform() { return I(); }
        public static MagicPlatform GetMagicPlatform() { return I(); }
        /// <summary>
        /// Converts by numeric value, so ApplicationPlatform must hold members numbered like
        /// STANDALONE 0, WEBPLAYER 1 and MOBILE 2 for the result to mean the same platform.
        /// </summary>
        public static ApplicationPlatform B() { return (ApplicationPlatform)I(); }
        public static ApplicationPlatform GetApplicationPlatform() { return B(); }
        public static AppPlatform GetAppPlatform() { return AppPlatform.Default; }

        public static MagicBuildTarget C() {
            // The OSX editor reports as StandaloneOSXIntel, while the Windows editor and any
            // platform not listed fall through to StandaloneWindows.
            switch (UnityEngine.Application.platform) {
                case RuntimePlatform.Android: return MagicBuildTarget.Android;
                case RuntimePlatform.IPhonePlayer: return MagicBuildTarget.iPhone;
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.OSXWebPlayer: return MagicBuildTarget.WebPlayer;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor: return MagicBuildTarget.StandaloneOSXIntel;
                case RuntimePlatform.LinuxPlayer: return MagicBuildTarget.StandaloneLinux;
                default: return MagicBuildTarget.StandaloneWindows;
            }
        }
        public static MagicBuildTarget GetBuildTarget() { return C(); }

        public static UnknownPlatformBehaviour GetPlatformBehaviour() {
            return I() == MagicPlatform.MOBILE ? UnknownPlatformBehaviour.WARNING : UnknownPlatformBehaviour.IGNORE;
        }

        /// <summary>
        /// Mobile screens keep the resolution the device has.
        /// </summary>
        public static bool IsResolutionFixed() { return I() == MagicPlatform.MOBILE; }
        /// <summary>
        /// True on standalone and mobile; only the web player scales.
        /// </summary>
        public static bool UsesNativeResolution() { return I() != MagicPlatform.WEBPLAYER; }
        /// <summary>
        /// Always false inside the editor, whatever the platform mapping gives.
        /// </summary>
        public static bool RequiresEmptySkin() { return UnityEngine.Application.isEditor == false && I() != MagicPlatform.WEBPLAYER; }
        public static bool CanUseFacebook() { return I() != MagicPlatform.STANDALONE; }
        public static void SetPluginMode(bool q) { pluginMode = q; }

        /// <summary>
        /// True when the game itself shows the licence: it was not started through the launcher's plugin, which shows it.
        /// </summary>
        public static bool L() { return !pluginMode; }

        /// <summary>
        /// Which update server the build talks to.
        /// </summary>
        public static ClientUpdate.MagicUpdateServer J() {
            // The number stored in the game settings is cast directly to the update-server type,
            // so the settings must hold a value that type defines.
            return (ClientUpdate.MagicUpdateServer)g().GsUpdateServer;
        }

        ///////////////////////////////////////////////////////////////////////////
        // settings and flags

        /// <summary>
        /// Loads the build's own settings from the resources, when the build ships them.
        /// </summary>
        public static void RegisterBuildResources() {
            // When the resource is missing or cannot be read, it falls back to g(), which keeps
            // any settings already created or else makes an empty one.
            gameSettings = LoadResource<XmlLocalSettingsApp>("ApplicationSettings") ?? g();
        }

        private static T LoadResource<T>(string path) where T : class {
            // Resources.Load takes a path relative to a Resources folder without its extension;
            // anything that is not a TextAsset yields null here.
            TextAsset asset = Resources.Load(path) as TextAsset;
            if (asset == null) {
                return null;
            }
            // Deserialization failures are logged as errors and turned into null, so callers only
            // need to handle null for both a missing and a broken resource.
            try {
                using (StringReader reader = new StringReader(asset.text)) {
                    return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
                }
            } catch (Exception ex) {
                LogException("could not read " + path, ex, null);
                return null;
            }
        }

        public static void Initialize() {
            // Reads the settings through g(), so calling this before RegisterBuildResources copies
            // the flag from an empty default object.
            IsDebug = IsFlagSet(DebugFlags.Cheats);
        }

        public static XmlLocalSettingsApp g() {
            // Lazily creates an empty settings object, so callers never receive null.
            if (gameSettings == null) {
                gameSettings = new XmlLocalSettingsApp();
            }
            return gameSettings;
        }
        public static XmlLocalSettingsApp GetGameSettings() { return g(); }

        public static XmlLocalSettingsDialogApp H() {
            if (buildSettings == null) {
                // The resource is read only the first time; when it is absent, the empty default
                // object is cached and the resource is not tried again.
                buildSettings = LoadResource<XmlLocalSettingsDialogApp>("ProjectSectionApplication") ?? new XmlLocalSettingsDialogApp();
            }
            return buildSettings;
        }
        public static XmlLocalSettingsDialogApp GetBuildSettings() { return H(); }

        public static bool IsFlagSet(DebugFlags q) {
            bool[] flags = g().GsRuntimeFlags;
            // Looks the flag up by its enum number, so the array order must match the DebugFlags
            // numbering.
            int index = (int)q;
            // A null array or an index past its end counts as not set; for example, a three-entry
            // array and a flag numbered 5 give false.
            return flags != null && index < flags.Length && flags[index];
        }
        public static bool A(DebugFlags q) { return IsFlagSet(q); }
        public static bool IsEnabled(DebugFlags q) { return IsFlagSet(q); }
        public static bool IsSet(DebugFlags q) { return IsFlagSet(q); }

        /// <summary>
        /// A cheat flag counts also when a file of its name lies in the persistent folder.
        /// </summary>
        public static bool IsCheatFileAvailable(DebugFlags q) {
            // The file name is the flag's enum name with no extension, e.g. "<persistent
            // folder>/Cheats"; only its existence is checked, not its content.
            return IsFlagSet(q) || File.Exists(Path.Combine(c(), q.ToString()));
        }

        public static string RuntimeConfiguration() {
            // Example: with only Cheats and DebugOptions set this gives "Cheats,DebugOptions", in
            // the order Enum.GetValues returns, which is by value; when no flag is set it gives an
            // empty string.
            return string.Join(",", Enum.GetValues(typeof(DebugFlags)).Cast<DebugFlags>().Where(IsFlagSet).Select(x => x.ToString()).ToArray());
        }

        public static bool IsRelease() { return H().GsGuiHide; }
        public static bool IsDebugMode() { return IsFlagSet(DebugFlags.DebugOptions); }
        public static bool IsQAMode() { return IsFlagSet(DebugFlags.Cheats); }
        public static bool IsHudHidden() { return H().GsGuiHide; }
        public static bool ShowControlBounds() { return IsFlagSet(DebugFlags.ShowUIInHierarchyBox); }

        /// <summary>
        /// True when the touch buttons' backgrounds are shown.
        /// </summary>
        public static bool F() { return I() == MagicPlatform.MOBILE; }

        /// <summary>
        /// In the editor the protobuf forms of the config are read as well.
        /// </summary>
        public static bool G() { return IsFlagSet(DebugFlags.Cheats); }

        ///////////////////////////////////////////////////////////////////////////
        // command line

        /// <summary>
        /// The value that follows the named argument on the command line, or null.
        /// </summary>
        public static string c(string q) {
            // Environment.GetCommandLineArgs includes the program path as its first entry, which
            // is simply compared like any other argument.
            string[] args = Environment.GetCommandLineArgs();
            // Stops one short of the end because a name given as the last argument has no value
            // after it and yields null; the first match wins.
            for (int i = 0; i < args.Length - 1; i++) {
                if (args[i] == q) {
                    return args[i + 1];
                }
            }
            return null;
        }

        public static bool HasCommandLineArg(string q) {
            // The match is exact and case-sensitive, and a name that appears only as a value also
            // counts.
            return Environment.GetCommandLineArgs().Contains(q);
        }

        ///////////////////////////////////////////////////////////////////////////
        // time

        /// <summary>
        /// Seconds for the GUI's own timers, unaffected by the time scale (the results screen runs at 0).
        /// </summary>
        public static float A() { return UnityEngine.Time.realtimeSinceStartup; }
        // ElapsedTimer reads this as its REALTIME base: it runs on while the race's timeScale is 0.
        public static float i() { return UnityEngine.Time.realtimeSinceStartup; }
        /// <summary>
        /// Scaled game time, which stops while the time scale is 0, unlike the real-time methods
        /// above and below.
        /// </summary>
        public static float GetTime() { return UnityEngine.Time.time; }
        public static float Now() { return UnityEngine.Time.time; }

        /// <summary>
        /// Seconds since the program started, unaffected by the time scale.
        /// </summary>
        public static float GetRealTime() { return UnityEngine.Time.realtimeSinceStartup; }

        ///////////////////////////////////////////////////////////////////////////
        // files

        public static string c() { return UnityEngine.Application.persistentDataPath; }
        public static string GetPersistentPath() { return c(); }
        public static string GetStoragePath() { return c(); }

        /// <summary>
        /// A missing file yields null instead of an exception.
        /// </summary>
        public static byte[] ReadAllBytes(FileInfo q) {
            return q.Exists ? File.ReadAllBytes(q.FullName) : null;
        }
        public static byte[] A(FileInfo q) { return ReadAllBytes(q); }

        public static void WriteAllBytes(string q, byte[] r) {
            // Creates any missing parent folders first; a bare file name has no folder part, so it
            // is written relative to the current directory, and an existing file is overwritten.
            string folder = Path.GetDirectoryName(q);
            if (!string.IsNullOrEmpty(folder)) {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllBytes(q, r);
        }
        public static void A(string q, byte[] r) { WriteAllBytes(q, r); }

        /// <summary>
        /// The text of a file, or null when it can't be read.
        /// </summary>
        public static string F(string q) {
            // Every read failure becomes null, whereas an empty file returns an empty string.
            try {
                return File.ReadAllText(q);
            } catch (Exception) {
                return null;
            }
        }

        public static void CreateDirectory(string q) { Directory.CreateDirectory(q); }

        /// <summary>
        /// File.Copy throws when the target exists unless s is true.
        /// </summary>
        public static void CopyFile(string q, string r, bool s) { File.Copy(q, r, s); }

        public static IEnumerable<string> GetFiles(string q, bool r) {
            // A missing folder gives an empty sequence rather than an exception.
            if (!Directory.Exists(q)) {
                return new string[0];
            }
            // Backslashes are turned into forward slashes so paths look alike on every platform.
            return Directory.GetFiles(q, "*", r ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(x => x.Replace('\\', '/'));
        }
        public static IEnumerable<string> a(string q, bool r) { return GetFiles(q, r); }

        public static string FormatSize(long q) {
            // Example: 1536 bytes gives "1.5 KB", 1048576 gives "1.0 MB", and 1023 gives "1023 B";
            // the decimal separator follows the current culture.
            if (q >= 1024 * 1024) {
                return (q / (1024f * 1024f)).ToString("0.0") + " MB";
            }
            if (q >= 1024) {
                return (q / 1024f).ToString("0.0") + " KB";
            }
            return q + " B";
        }

        ///////////////////////////////////////////////////////////////////////////
        // misc

        public static string Hash(string q) {
            using (MD5 md5 = MD5.Create()) {
                // Gives 32 lowercase hex digits of the MD5 of the UTF-8 bytes, and null is hashed
                // like an empty string.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(q ?? string.Empty))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
        /// <summary>
        /// Returns exactly the Hash result, so both give equal strings for equal input.
        /// </summary>
        public static string EncryptPassword(string q) { return Hash(q); }

        public static int ParseInt(string q, int r, int s) {
            try {
                // Example: "ff" with base 16 gives 255, while "zz", a value out of range or a base
                // other than 2, 8, 10 or 16 throws and returns the default r.
                return Convert.ToInt32(q, s);
            } catch (Exception) {
                return r;
            }
        }

        public static bool TryParseEnum<T>(string q, ref T r) {
            try {
                // Case-insensitive and also accepts numeric text; on failure r keeps the value it
                // came in with.
                r = (T)Enum.Parse(typeof(T), q, true);
                return true;
            } catch (Exception) {
                return false;
            }
        }
        public static bool A<T>(string q, ref T r) { return TryParseEnum(q, ref r); }

        /// <summary>
        /// A deep copy through the xml serializer.
        /// </summary>
        public static T a<T>(T q) where T : class {
            return XmlTools.Clone<T>(q);
        }

        /// <summary>
        /// The most derived class of the loaded game types that stands for q.
        /// </summary>
        public static Type a(Type q) {
            // Searches only q's own assembly, in the order GetTypes returns, in a single pass.
            Type result = q;
            foreach (Type type in q.Assembly.GetTypes()) {
                // From an abstract result any concrete descendant may be taken, but from a
                // concrete result only a direct subclass may; so for A, B : A and C : B, C is
                // reached only when GetTypes lists B before C.
                if (!type.IsAbstract && q.IsAssignableFrom(type) && result.IsAssignableFrom(type) && type != result
                    && (result.IsAbstract || type.BaseType == result)) {
                    result = type;
                }
            }
            return result;
        }

        public static FieldInfo[] GetFields(Type q) {
            List<FieldInfo> fields = new List<FieldInfo>();
            // Walks from q up its base chain to just below object; DeclaredOnly lists each field
            // once on the type that declares it, so private fields of base classes are included,
            // derived fields first.
            for (Type type = q; type != null && type != typeof(object); type = type.BaseType) {
                fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }
            return fields.ToArray();
        }

        public static List<T> GetBehaviours<T>(GameObject q) where T : Component {
            // A null object gives an empty list rather than an exception.
            return q == null ? new List<T>() : q.GetComponents<T>().ToList();
        }

        /// <summary>
        /// The object and all below it, as Unity's SetActiveRecursively: DrivingControlsView turns
        /// the whole "Input" tree on to find its buttons' meshes, then off, then one scheme on.
        /// </summary>
        public static void SetActive(GameObject q, bool r) {
            if (q != null) {
                // Sets the parent before recursing, one call per level of the hierarchy.
                q.SetActive(r);
                for (int i = 0; i < q.transform.childCount; i++) {
                    SetActive(q.transform.GetChild(i).gameObject, r);
                }
            }
        }
        public static void A(GameObject q, bool r) { SetActive(q, r); }

        /// <summary>
        /// The device this runs on.
        /// </summary>
        public static DeviceInfo e() { return new DeviceInfo(); }

        /// <summary>
        /// The installation id of this copy of the game, kept in the persistent folder.
        /// </summary>
        public static string f() {
            // The id is created once per persistent folder and read back from disk on every call.
            string path = Path.Combine(c(), "installation");
            if (!File.Exists(path)) {
                // Format "N" gives 32 hex digits without dashes, stored as ASCII with no line
                // break.
                WriteAllBytes(path, Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N")));
            }
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Quits the application.
        /// </summary>
        public static void M() { UnityEngine.Application.Quit(); }
        /// <summary>
        /// Application.Quit has no effect while running inside the editor.
        /// </summary>
        public static void DoExit() { M(); }
    }
}
