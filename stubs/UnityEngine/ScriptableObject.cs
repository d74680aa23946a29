// Stands in for UnityEngine.ScriptableObject: a data object outside any GameObject, alive until destroyed.
using System;

namespace UnityEngine {
    public class ScriptableObject : Object {
        public static ScriptableObject CreateInstance(Type type) {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.RegisterAsset(so);
            Engine.SendMessageTo(so, "Awake", null, false);
            Engine.SendMessageTo(so, "OnEnable", null, false);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(string className) {
            Type type = Engine.FindTypeByName(className, typeof(ScriptableObject));
            // An unknown name gives null silently here, where Unity also logs an error.
            return type != null ? CreateInstance(type) : null;
        }

        internal override void OnEngineDestroy() {
            if (m_Destroyed) {
                return;
            }
            Engine.SendMessageTo(this, "OnDisable", null, false);
            Engine.SendMessageTo(this, "OnDestroy", null, false);
            base.OnEngineDestroy();
            Engine.UnregisterAsset(this);
        }
    }
}
