using Startup;

/// <summary>
/// Sets up the native audio plugin (used on Android).
/// </summary>
public class AudioPluginManager : SceneState
{
    /// <summary>
    /// Whether the game's music keeps playing while another player's music runs.
    /// </summary>
    public bool playWhenIpodPlaying = true;

    public void Init(int value)
    {
        Core.Logger.L(LogCat.PLUGINS, "audio plugin init " + value + ", playWhenIpodPlaying " + playWhenIpodPlaying);
        Plugins.Audio.AudioPlugin.Init(value, playWhenIpodPlaying);
    }
}
