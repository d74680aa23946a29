using Startup;

/// <summary>
/// Opens pages in the native web view. It runs as a child of the state that opened it and removes
/// itself once the view is closed.
/// </summary>
public class WebViewPluginManager : SceneState
{
    private bool closed;

    /// <summary>
    /// Runs a web view command by name; "Open" shows the page args[0]. Unknown names do nothing.
    /// </summary>
    public void A(string methodName, string[] args)
    {
        Core.Logger.L(LogCat.PLUGINS, "WebViewPluginManager Call: " + methodName);
        switch (methodName)
        {
        case "Open":
            closed = false;
            Plugins.WebView.WebViewPlugin.Open(args[0], OnClosed);
            break;
        }
    }

    public override void Tick()
    {
        base.Tick();
        if (closed)
        {
            closed = false;
            RemoveSelf();
        }
    }

    private void OnClosed()
    {
        closed = true;
    }
}
