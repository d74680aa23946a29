using Startup;

/// <summary>
/// Drives the AdMob plugin: the banner shown on menus, loading and result screens, and the
/// full-screen ad at the start of a duel. Until Init has run with an AdMob id every call leaves the
/// plugin alone.
/// </summary>
public class AdMobPluginManager : SceneState
{
    /// <summary>
    /// Height in pixels of the loaded banner; 0 until the plugin reports one.
    /// </summary>
    public int aXc;

    private bool initialized;
    private bool bannerVisible;

    public void Init(string adMobId, bool testing)
    {
        Core.Logger.L(LogCat.PLUGINS, "AdMob init with id " + adMobId + (testing ? " (test ads)" : string.Empty));
        Plugins.AdMob.AdMobPlugin.Init(adMobId, testing);
        initialized = true;
    }

    /// <summary>
    /// Whether ads run at all, that is whether Init was called.
    /// </summary>
    public bool aH()
    {
        return initialized;
    }

    /// <summary>
    /// Whether the banner is meant to be visible (the last value given to D).
    /// </summary>
    public bool ai()
    {
        return bannerVisible;
    }

    /// <summary>
    /// Shows or hides the banner.
    /// </summary>
    public void D(bool visible)
    {
        bannerVisible = visible;
        if (initialized)
        {
            Plugins.AdMob.AdMobPlugin.SetBannerVisible(visible);
        }
    }

    /// <summary>
    /// Requests a banner; once loaded its height is kept in aXc.
    /// </summary>
    public void aJ()
    {
        if (!initialized)
        {
            return;
        }
        Plugins.AdMob.AdMobPlugin.LoadBanner(OnBannerLoaded, OnAdFailed);
    }

    /// <summary>
    /// Shows the full-screen ad of a placement.
    /// </summary>
    public void A(AdPlacement placement, AdFormat format)
    {
        if (!initialized)
        {
            return;
        }
        Plugins.AdMob.AdMobPlugin.ShowAd(placement.ToString(), format.ToString(), OnAdFailed);
    }

    public void HideBanner()
    {
        D(false);
    }

    public void SetBannerVisible(bool visible)
    {
        D(visible);
    }

    public bool IsBannerVisible()
    {
        return ai();
    }

    public void LoadBanner()
    {
        aJ();
    }

    public void ShowAd(AdPlacement placement, AdFormat format)
    {
        A(placement, format);
    }

    private void OnBannerLoaded(int height)
    {
        aXc = height;
    }

    private void OnAdFailed(string error)
    {
        Core.Logger.L(LogCat.PLUGINS, "AdMob: " + error);
    }

    public enum AdPlacement
    {
        DuelStart
    }

    public enum AdFormat
    {
        Standard
    }
}
