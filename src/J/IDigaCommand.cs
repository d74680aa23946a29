using i;

namespace J {
    /// <summary>
    /// A connection that single commands can be sent through.
    /// </summary>
    public interface IDigaCommand {
        /// <summary>
        /// Sends one command.
        /// </summary>
        void A(GhostData l);

        /// <summary>
        /// The id under which DigaCommandRegistry keeps the connection.
        /// </summary>
        int d();
    }
}
