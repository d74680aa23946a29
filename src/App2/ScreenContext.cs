// GameRoot keeps its node lists under the older name of this type.
global using TrackedComponent = App2.ScreenContext;

using UnityEngine;

namespace App2
{
    /**
     * Base of every behaviour the root keeps track of.
     * <para>A component registers with GameRoot when it wakes and unregisters when it is destroyed.</para>
     */
    public class ScreenContext : MonoBehaviour
    {
        public virtual void Awake()
        {
            GameRoot.OnChildRemoved( this );
        }

        public virtual void OnEnable()
        {
        }

        public virtual void OnDisable()
        {
        }

        public virtual void OnDestroy()
        {
            GameRoot.RaiseStateExited( this );
        }

        public virtual void OnApplicationQuit()
        {
        }
    }
}
