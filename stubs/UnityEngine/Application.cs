// Stands in for UnityEngine.Application: platform and paths from the host's settings, level loading and quitting.
namespace UnityEngine {
    public static class Application {
        public static RuntimePlatform platform {
            get { return Engine.Platform; }
        }

        public static bool isEditor {
            get { return Engine.IsEditor; }
        }

        public static bool isPlaying {
            get { return true; }
        }

        public static bool isWebPlayer {
            get { return Engine.Platform == RuntimePlatform.WindowsWebPlayer || Engine.Platform == RuntimePlatform.OSXWebPlayer; }
        }

        public static string persistentDataPath {
            get { return Engine.PersistentDataPath; }
        }

        public static string dataPath {
            get { return Engine.AssetsPath; }
        }

        public static SystemLanguage systemLanguage {
            get { return Engine.Language; }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static string loadedLevelName {
            get { return Engine.s_LoadedLevelName; }
        }

        public static int loadedLevel {
            get { return Engine.s_LoadedLevel; }
        }

        /// Loads the scene at the end of this frame: objects not kept by DontDestroyOnLoad are destroyed, then Engine.SceneBuilder builds it.
        public static void LoadLevel(string name) {
            Engine.RequestLevel(name);
        }

        public static void LoadLevel(int index) {
            Engine.RequestLevel(Engine.Scenes[index]);
        }

        /// Adds the scene's objects at the end of this frame and keeps the loaded ones.
        public static void LoadLevelAdditive(string name) {
            Engine.RequestLevel(name, true);
        }

        /// Sends OnApplicationQuit to the live scripts and ends the player loop.
        public static void Quit() {
            Engine.Quit();
        }

        public static void OpenURL(string url) {
            Engine.OpenedUrls.Add(url);
            Engine.Log.WriteLine("[url] " + url);
        }
    }
}
