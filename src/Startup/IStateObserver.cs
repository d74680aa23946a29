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
    /// Asks a state to change to the singleton state of type T.
    /// </summary>
    public class StateChangeRequest<T> {
    }
}
