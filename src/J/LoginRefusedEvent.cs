using i;

namespace J {
    /// <summary>
    /// Raised by DigaCommandSender when the server refused the login: its message and error code.
    /// </summary>
    public class LoginRefusedEvent {
        public string atI;
        public GhostData.ErrorCodes ath;

        public LoginRefusedEvent(string l, GhostData.ErrorCodes m) {
            atI = l;
            ath = m;
        }
    }
}
