namespace Client {
    /// <summary>
    /// Raised by J.DigaCommandSender when its login succeeded.
    /// </summary>
    public class LoginSuccessMessage {
    }
}
