using System.Collections.Generic;
using Startup;

namespace J {
    /// <summary>
    /// Keeps the open connections to the game server by id.
    /// </summary>
    public class DigaCommandRegistry : SceneState {
        private readonly Dictionary<int, IDigaCommand> connections = new Dictionary<int, IDigaCommand>();

        /// <summary>
        /// Adds an opened connection.
        /// </summary>
        public void a(IDigaCommand l) {
            connections[l.d()] = l;
        }

        /// <summary>
        /// Removes the connection with id l.
        /// </summary>
        public void A(int l) {
            connections.Remove(l);
        }
    }
}
