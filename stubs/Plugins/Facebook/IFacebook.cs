// Stands in for the Facebook SDK's platform bridge types: IFacebook, IOSFacebook and FBComponentFactory.
using UnityEngine;

namespace Facebook {
    /// <summary>A platform's native Facebook bridge. The stand-in's FB answers every call itself.</summary>
    public interface IFacebook {
    }

    /// <summary>The iOS native bridge component; there is no iOS SDK behind it here.</summary>
    public class IOSFacebook : MonoBehaviour, IFacebook {
    }

    public static class FBComponentFactory {
        private const string GameObjectName = "UnityFacebookSDKPlugin";

        /// <summary>The one component of type T on the SDK's kept GameObject, made on first use.</summary>
        public static T GetComponent<T>() where T : MonoBehaviour {
            GameObject owner = GameObject.Find(GameObjectName);
            if (owner == null) {
                owner = new GameObject(GameObjectName);
                Object.DontDestroyOnLoad(owner);
            }
            T component = owner.GetComponent<T>();
            if (component == null) {
                component = owner.AddComponent<T>();
            }
            return component;
        }
    }
}
