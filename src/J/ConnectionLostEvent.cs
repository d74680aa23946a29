namespace J {
    /// <summary>
    /// Raised by DigaCommandSender: The connection broke off; DigaCommandSender.b() can resend.
    /// </summary>
    public class ConnectionLostEvent {
    }
}
