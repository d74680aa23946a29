namespace H {
    /// <summary>
    /// A ranking position waiting to be stored for a competition (Ads.CompetitionRanks).
    /// </summary>
    public class HJ {
    }
}
