namespace Client {
    /// <summary>
    /// Membership states of a group member.
    /// </summary>
    public static class gq {
        /// <summary>
        /// A member's state: none (0), invited (ajw), accepted (aKB), asked to join (ajx), left or
        /// refused (ajY).
        /// </summary>
        public enum gR {
            NONE = 0,
            ajw = 1,
            aKB = 2,
            ajx = 3,
            ajY = 4
        }
    }
}
