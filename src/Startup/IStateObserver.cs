using System.Collections.Generic;

namespace Startup {
    /// <summary>
    /// Watches states come and go and receives their messages (analytics).
    /// </summary>
    public interface IStateObserver {
        void C(SceneState q);

        void c(SceneState q);

        void A(string q, Dictionary<string, string> r);

        void a(string q, Dictionary<string, string> r);

        void g(string q);
    }

    /// <summary>
    /// A state's declared edge: a static field named "Edge..." whose type names the state it leads to.
    /// </summary>
    public abstract class StateConstant {
        /// <summary>
        /// The edge's label.
        /// </summary>
        public string yF;
    }

    /// <summary>
    /// Asks a state to change to the singleton state of type T.
    /// </summary>
    public class StateChangeRequest<T> : StateConstant {
    }
}
