using Core;
using i;
using Startup;

namespace J {
    /// <summary>
    /// Where a DigaCommandSender reports to: connection events go to the state's OnEvent, answered
    /// commands to their owner's OnChildRemoved(object).
    /// </summary>
    public class DigaCallback {
        private readonly ControlNode node;

        public DigaCallback(ControlNode l) {
            node = l;
        }

        /// <summary>
        /// The state that runs the sender's requests.
        /// </summary>
        public ControlNode Node {
            get { return node; }
        }

        /// <summary>
        /// Raises a connection event in the state.
        /// </summary>
        public void A(object l) {
            bool handled = false;
            node.OnEvent(l, ref handled);
        }

        /// <summary>
        /// Hands an answered command to its owner, or to the state when it has none.
        /// </summary>
        public void B(GhostData l) {
            SceneState owner = l.asl ?? node as SceneState;
            if (owner != null) {
                owner.OnChildRemoved((object)l);
            }
        }
    }
}
