/// <summary>
/// Push messages through the iOS plugin; Apple's service needs no sender id.
/// </summary>
public class PushMessageIosManager : hK
{
    protected override void Register(string senderId)
    {
        Plugins.Push.PushPlugin.Register("ios", null, OnPluginMessage);
    }
}
