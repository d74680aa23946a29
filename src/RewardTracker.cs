using Startup;

/// <summary>
/// Reports conversions to HasOffers' MobileAppTracking. I tracks an action once Init has run.
/// </summary>
public class RewardTracker : SceneState
{
    private bool initialized;

    public void Init(string advertiserId, string conversionKey)
    {
        Core.Logger.L(LogCat.PLUGINS, "RewardTracker init, advertiser " + advertiserId);
        Plugins.HasOffers.MobileAppTracker.Init(advertiserId, conversionKey);
        initialized = true;
    }

    public void I(string action)
    {
        if (!initialized)
        {
            return;
        }
        Core.Logger.L(LogCat.PLUGINS, "RewardTracker action " + action);
        Plugins.HasOffers.MobileAppTracker.TrackAction(action);
    }
}
