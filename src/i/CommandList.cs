using System.Collections.Generic;
using System.Text;

namespace i {
    /// <summary>
    /// An ordered list of commands handed to J.DigaCommandSender in one batch.
    /// </summary>
    public class CommandList {
        private readonly List<GhostData> commands = new List<GhostData>();

        /// <summary>
        /// Number of commands.
        /// </summary>
        public int a() {
            return commands.Count;
        }

        /// <summary>
        /// The command at index l.
        /// </summary>
        public GhostData A(int l) {
            return commands[l];
        }

        /// <summary>
        /// One line "name: (code) text" for each command that was answered with an error.
        /// </summary>
        public string D() {
            StringBuilder text = new StringBuilder();
            foreach (GhostData command in commands) {
                if (command.E()) {
                    text.Append(command.b()).Append(": (").Append(command.a()).Append(") ").Append(command.B()).Append('\n');
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Appends a command.
        /// </summary>
        public void A(GhostData l) {
            commands.Add(l);
        }
    }
}
