namespace Client {
    /// <summary>
    /// What the achievement screens show of any achievement: its id (aJW), its count (aJw) and
    /// the economy type it pays in (TypeId).
    /// </summary>
    public interface IAchievementData {
        int aJW { get; }
        int aJw { get; }
        int TypeId { get; }
    }
}
