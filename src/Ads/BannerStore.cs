namespace Ads
{
    /// <summary>
    /// Says which banner each billboard ad group shows. The banners ship with the game's ad data:
    /// a group shows the banner of its own id, and a group without a valid id has none.
    /// </summary>
    public class BannerStore
    {
        /// <summary>
        /// Whether billboard banners are available; they ship with the game, so always.
        /// </summary>
        public bool A()
        {
            return true;
        }

        /// <summary>
        /// The banner id of a group, or 0 when it has none. A missing banner is logged only for
        /// groups that must not be removed.
        /// </summary>
        public int A(int groupId, bool removeable)
        {
            if (groupId > 0)
            {
                return groupId;
            }
            if (!removeable)
            {
                Core.Logger.a(LogCat.DIGA, "could not find bannerId for group " + groupId, null);
            }
            return 0;
        }
    }
}
