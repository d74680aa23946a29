namespace Startup {
    /// <summary>
    /// Loading steps in the order they complete.
    /// </summary>
    public enum LoadingPhase {
        BUNDLES,
        POSTACTIONS,
        FINISHED
    }

    /// <summary>
    /// Platform kinds as the storage and update code names them.
    /// </summary>
    public enum ApplicationPlatform {
        STANDALONE,
        WEBPLAYER,
        MOBILE
    }
}
