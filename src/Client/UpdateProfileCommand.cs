using i;
using Startup;

namespace Client {
    /// <summary>
    /// Changes the logged-in account's profile to the given fields.
    /// </summary>
    public class UpdateProfileCommand : RegisterCommand {
        public UpdateProfileCommand(SceneState l, RegisterData m) : base(l, "updateprofile", m) {
        }
    }
}
