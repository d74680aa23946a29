// Stands in for UnityEngine.Screen: the window size from the host's settings, plus display state the game sets.
namespace UnityEngine {
    public static class Screen {
        public static int width {
            get { return Engine.ScreenWidth; }
        }

        public static int height {
            get { return Engine.ScreenHeight; }
        }

        public static bool fullScreen { get; set; }

        public static bool showCursor { get; set; } = true;

        /// SleepTimeout.NeverSleep is -1, SleepTimeout.SystemSetting is -2.
        public static int sleepTimeout { get; set; } = -2;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        /// The display's modes: here the one configured size.
        public static Resolution[] resolutions {
            get {
                Resolution r = new Resolution();
                r.width = Engine.ScreenWidth;
                r.height = Engine.ScreenHeight;
                r.refreshRate = 60;
                return new Resolution[] { r };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen) {
            // The size changes at once here, where Unity applies it at the end of the current
            // frame.
            Engine.ScreenWidth = width;
            Engine.ScreenHeight = height;
            fullScreen = fullscreen;
        }

        internal static void ResetState() {
            fullScreen = false;
            showCursor = true;
            sleepTimeout = -2;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    public struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public enum ScreenOrientation {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }
}
