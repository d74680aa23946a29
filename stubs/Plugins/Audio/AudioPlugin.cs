// Stands in for the Android native audio plugin. There is no device audio session here: it only keeps the settings it is given.
namespace Plugins.Audio {
    public static class AudioPlugin {
        public static int Value { get; private set; }
        public static bool PlayWhenOtherMusicPlays { get; private set; }

        public static void Init(int value, bool playWhenOtherMusicPlays) {
            Value = value;
            PlayWhenOtherMusicPlays = playWhenOtherMusicPlays;
        }
    }
}
