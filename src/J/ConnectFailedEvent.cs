namespace J {
    /// <summary>
    /// Raised by DigaCommandSender: The connection could not be established.
    /// </summary>
    public class ConnectFailedEvent {
    }
}
