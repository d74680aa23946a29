using Magic.Game.Common.Online;

namespace Client {
    /// <summary>
    /// Raised when a part of the profile (ChangedProperty) was taken from the server.
    /// </summary>
    public class ProfileChangedEvent {
        public Property ChangedProperty;

        public Property Kind {
            get { return ChangedProperty; }
        }
    }
}
