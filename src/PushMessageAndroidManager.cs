/// <summary>
/// Push messages through the Android plugin, which registers with the sender id.
/// </summary>
public class PushMessageAndroidManager : hK
{
    protected override void Register(string senderId)
    {
        Plugins.Push.PushPlugin.Register("android", senderId, OnPluginMessage);
    }
}
