// Stands in for UnityEngine.Object: identity, destroyed-means-null comparisons, Destroy, Instantiate, FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        static int s_NextInstanceId;

        int m_InstanceId = ++s_NextInstanceId;
        string m_Name = "";
        internal bool m_Destroyed;

        public string name {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        public int GetInstanceID() {
            return m_InstanceId;
        }

        public override string ToString() {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other) {
            Object o = other as Object;
            if (other != null && o == null) {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode() {
            return m_InstanceId;
        }

        static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static implicit operator bool(Object o) {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull) {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) {
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) {
                return;
            }
            Engine.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
            // The allowDestroyingAssets flag is ignored in this stub; Unity refuses to destroy an
            // asset and logs an error unless the flag is true.
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            if (IsNull(target)) {
                return;
            }
            // This stub does not check that the GameObject is a root one and sets the keep flag on
            // it regardless; Unity warns when it is given a non-root object.
            GameObject go = target as GameObject;
            if (go == null && target is Component) {
                go = ((Component)target).gameObject;
            }
            if (go != null) {
                go.m_KeepOnLoad = true;
            }
        }

        /// Called on the object being destroyed; components and game objects override it.
        internal virtual void OnEngineDestroy() {
            m_Destroyed = true;
        }

        public static Object Instantiate(Object original) {
            if (IsNull(original)) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            if (go != null) {
                return go.CloneTree(null);
            }
            Component component = original as Component;
            if (component != null) {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                component.gameObject.CloneTree(map);
                return map[component];
            }
            Object clone = original.CloneObject();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// A shallow copy with a fresh identity; engine bookkeeping is reset by the caller.
        internal Object CloneObject() {
            Object clone = (Object)MemberwiseClone();
            clone.m_InstanceId = ++s_NextInstanceId;
            clone.m_Destroyed = false;
            ScriptableObject so = clone as ScriptableObject;
            if (so != null) {
                Engine.RegisterAsset(so);
            }
            return clone;
        }

        public static Object FindObjectOfType(Type type) {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type) {
            List<Object> found = Engine.FindLive(type);
            Object[] result = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Count) : new Object[found.Count];
            found.CopyTo(result);
            return result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return (T[])FindObjectsOfType(typeof(T));
        }
    }
}
