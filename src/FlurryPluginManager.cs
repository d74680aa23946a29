using System.Collections.Generic;
using Startup;

/// <summary>
/// Sends the game's analytics to Flurry. Once its session has started it observes the states, so
/// SceneState's state messages become Flurry events and each state's time on screen a timed event.
/// </summary>
public class FlurryPluginManager : SceneState, IStateObserver
{
    public void StartSession(string apiKey)
    {
        Core.Logger.L(LogCat.PLUGINS, "Flurry session with key " + apiKey);
        Plugins.Flurry.FlurryAgent.StartSession(apiKey);
        SceneState.StateObserver = this;
    }

    /// <summary>
    /// A state was left: ends its timed event.
    /// </summary>
    public void C(SceneState state)
    {
        Plugins.Flurry.FlurryAgent.EndTimedEvent(state.GetType().Name);
    }

    /// <summary>
    /// A state was entered: starts its timed event.
    /// </summary>
    public void c(SceneState state)
    {
        Plugins.Flurry.FlurryAgent.LogEvent(state.GetType().Name, null, true);
    }

    public void A(string eventName, Dictionary<string, string> parameters)
    {
        Plugins.Flurry.FlurryAgent.LogEvent(eventName, parameters, false);
    }

    public void a(string eventName, Dictionary<string, string> parameters)
    {
        Plugins.Flurry.FlurryAgent.LogEvent(eventName, parameters, true);
    }

    public void g(string eventName)
    {
        Plugins.Flurry.FlurryAgent.EndTimedEvent(eventName);
    }
}
