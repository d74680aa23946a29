namespace J {
    /// <summary>
    /// Raised by DigaCommandSender: The server's answer was unusable; the connection is closed.
    /// </summary>
    public class InvalidAnswerEvent {
    }
}
