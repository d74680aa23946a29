using Core;
using Startup;

/// <summary>
/// Runs the store's licence check through the licence plugin. When the check has finished its
/// result is raised at the root as a jU event.
/// </summary>
public class LicensePluginManager : SceneState
{
    /// <summary>
    /// Starts a licence check. retryEnabled says whether a refusal may be retried and is handed on
    /// in the result.
    /// </summary>
    public void D(bool retryEnabled)
    {
        Logger.L(LogCat.PLUGINS, "licence check");
        Plugins.Licence.LicencePlugin.Check(answer => OnAnswer(answer, retryEnabled));
    }

    private void OnAnswer(string answer, bool retryEnabled)
    {
        Logger.L(LogCat.PLUGINS, "licence check answered " + answer);
        ControlNode.RaiseRootEvent(new jU { Licensed = answer == "licensed", RetryEnabled = retryEnabled });
    }

    /// <summary>
    /// The result of a licence check.
    /// </summary>
    public class jU
    {
        public bool Licensed;
        public bool RetryEnabled;
    }
}
