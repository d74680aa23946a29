using Startup;

/// <summary>
/// Base of the push-message plugin managers. K registers the device for push messages; the
/// plugin's answer arrives in axk as the action ("register", "unregister" or "general") followed
/// by its argument (the token, or "error").
/// </summary>
public abstract class hK : SceneState
{
    /// <summary>
    /// The plugin's last message split at ';', or null when none is pending. The reader sets it
    /// back to null once handled.
    /// </summary>
    public string[] axk;

    /// <summary>
    /// Registers with the given sender id (the project id of the push service).
    /// </summary>
    public void K(string senderId)
    {
        axk = null;
        Core.Logger.L(LogCat.PLUGINS, GetType().Name + " register, sender " + senderId);
        Register(senderId);
    }

    /// <summary>
    /// Whether a plugin message is waiting in axk.
    /// </summary>
    public bool ai()
    {
        return axk != null && axk.Length > 0;
    }

    protected abstract void Register(string senderId);

    protected void OnPluginMessage(string message)
    {
        Core.Logger.L(LogCat.PLUGINS, GetType().Name + " message: " + message);
        if (!string.IsNullOrEmpty(message))
        {
            axk = message.Split(';');
        }
    }
}
