// Stands in for UnityEngine.GameObject: a named, activatable node holding a Transform and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_KeepOnLoad;
        internal bool m_Destroying;
        Transform m_Transform;
        bool m_ActiveSelf = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) {
            this.name = name;
            m_Transform = new Transform();
            Attach(m_Transform);
            Engine.RegisterGameObject(this);
        }

        public GameObject(string name, params Type[] components) : this(name) {
            foreach (Type type in components) {
                AddComponent(type);
            }
        }

        public Transform transform {
            get { return m_Transform; }
        }

        public string tag {
            get { return m_Tag; }
            // Any string is stored here, including one that is not in the tag list. Unity logs an
            // error when a game object is given a tag that is not defined.
            set { m_Tag = value ?? "Untagged"; }
        }

        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool activeSelf {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy {
            get {
                if (!m_ActiveSelf || m_Destroyed) {
                    return false;
                }
                Transform parent = m_Transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool active {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value) {
            if (m_ActiveSelf == value) {
                return;
            }
            m_ActiveSelf = value;
            RefreshActivationTree();
        }

        /// Sends Awake/OnEnable/OnDisable where this object's subtree changed state.
        internal void RefreshActivationTree() {
            foreach (Component c in m_Components.ToArray()) {
                c.RefreshActivation();
            }
            foreach (Transform child in m_Transform.m_Children.ToArray()) {
                child.gameObject.RefreshActivationTree();
            }
        }

        internal void Attach(Component c) {
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) {
                Engine.RegisterBehaviour(mb);
            }
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType) {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract) {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type.");
                return null;
            }
            if (componentType == typeof(Transform)) {
                return m_Transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (Type needed in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 }) {
                    if (needed != null && GetComponent(needed) == null) {
                        AddComponent(needed);
                    }
                }
            }
            Component c;
            try {
                c = (Component)Activator.CreateInstance(componentType, true);
            } catch (TargetInvocationException e) {
                throw e.InnerException;
            }
            Attach(c);
            c.RefreshActivation();
            return c;
        }

        /// Unity 4's AddComponent by class name: the component type with that simple name in any loaded assembly.
        public Component AddComponent(string className) {
            Type type = Engine.FindTypeByName(className, typeof(Component));
            if (type == null) {
                Debug.LogError("AddComponent: script '" + className + "' not found.");
                return null;
            }
            return AddComponent(type);
        }

        public Component GetComponent(Type type) {
            foreach (Component c in m_Components) {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type) {
            foreach (Component c in m_Components) {
                if (!c.m_Destroyed && c.GetType().Name == type) {
                    return c;
                }
            }
            return null;
        }

        public Component[] GetComponents(Type type) {
            List<Component> found = new List<Component>();
            Collect(type, false, false, found);
            return found.ToArray();
        }

        public T[] GetComponents<T>() {
            List<Component> found = new List<Component>();
            Collect(typeof(T), false, false, found);
            return ToArray<T>(found);
        }

        public Component GetComponentInChildren(Type type) {
            List<Component> found = new List<Component>();
            Collect(type, true, false, found);
            return found.Count > 0 ? found[0] : null;
        }

        public T GetComponentInChildren<T>() {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type) {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            List<Component> found = new List<Component>();
            Collect(type, true, includeInactive, found);
            Component[] result = typeof(Component).IsAssignableFrom(type) ? (Component[])Array.CreateInstance(type, found.Count) : new Component[found.Count];
            found.CopyTo(result);
            return result;
        }

        public T[] GetComponentsInChildren<T>() {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            List<Component> found = new List<Component>();
            Collect(typeof(T), true, includeInactive, found);
            return ToArray<T>(found);
        }

        static T[] ToArray<T>(List<Component> found) {
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++) {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        void Collect(Type type, bool recurse, bool includeInactive, List<Component> found) {
            if (recurse && !includeInactive && !activeInHierarchy) {
                return;
            }
            foreach (Component c in m_Components) {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) {
                    found.Add(c);
                }
            }
            if (recurse) {
                foreach (Transform child in m_Transform.m_Children) {
                    child.gameObject.Collect(type, true, includeInactive, found);
                }
            }
        }

        public void SendMessage(string methodName) {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value) {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            int received = SendToComponents(methodName, value);
            if (received == 0 && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName) {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter) {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
            int received = Broadcast(methodName, parameter);
            if (received == 0 && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        int Broadcast(string methodName, object value) {
            int received = SendToComponents(methodName, value);
            foreach (Transform child in m_Transform.m_Children.ToArray()) {
                received += child.gameObject.Broadcast(methodName, value);
            }
            return received;
        }

        int SendToComponents(string methodName, object value) {
            if (!activeInHierarchy) {
                return 0;
            }
            int received = 0;
            object[] args = value == null ? null : new object[] { value };
            foreach (Component c in m_Components.ToArray()) {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && Engine.HasMessage(mb, methodName, args)) {
                    received++;
                    Engine.SendMessageTo(mb, methodName, args, false);
                }
            }
            return received;
        }

        /// Finds an active game object by name, or by a path with '/' ("/Root/Child" anchors at a root).
        public static GameObject Find(string name) {
            string[] parts = name.Split('/');
            bool anchored = name.StartsWith("/");
            foreach (GameObject go in Engine.LiveGameObjects()) {
                if (go.activeInHierarchy && go.MatchesPath(parts, anchored)) {
                    return go;
                }
            }
            return null;
        }

        bool MatchesPath(string[] parts, bool anchored) {
            Transform t = m_Transform;
            int i = parts.Length - 1;
            for (; i >= 0; i--) {
                if (parts[i].Length == 0 && i == 0 && anchored) {
                    break;
                }
                if (t == null || t.gameObject.name != parts[i]) {
                    return false;
                }
                t = t.parent;
            }
            return !anchored || t == null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
        /// a UnityException for a tag that is not in the tag list.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects()) {
                if (go.activeInHierarchy && go.m_Tag == tag) {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type) {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Only the cube gets a collider here, and no primitive gets a mesh or a material.
            // Unity gives a sphere a SphereCollider, a capsule or cylinder a CapsuleCollider, and
            // a plane or quad a MeshCollider, and it fills in the primitive's mesh and default
            // material.
            if (type == PrimitiveType.Cube) {
                go.AddComponent<BoxCollider>();
            }
            return go;
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

        /// Collects this object and its descendants, parents first.
        internal void CollectTree(List<GameObject> tree) {
            tree.Add(this);
            foreach (Transform child in m_Transform.m_Children) {
                child.gameObject.CollectTree(tree);
            }
        }

        /// Instantiate: copies this hierarchy with its components, redirects references into the copy, then activates it.
        internal GameObject CloneTree(Dictionary<Object, Object> map) {
            if (map == null) {
                map = new Dictionary<Object, Object>();
            }
            GameObject clone = CloneHierarchy(this, null, map);
            clone.name = name + "(Clone)";
            clone.m_Transform.m_LocalPosition = m_Transform.position;
            clone.m_Transform.m_LocalRotation = m_Transform.rotation;
            foreach (Object copy in map.Values) {
                if (copy is MonoBehaviour) {
                    RemapFields(copy, map);
                }
            }
            clone.RefreshActivationTree();
            return clone;
        }

        static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map) {
            GameObject go = new GameObject(source.name);
            go.m_Tag = source.m_Tag;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            go.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = go;
            map[source.m_Transform] = go.m_Transform;
            Transform t = go.m_Transform;
            t.m_LocalPosition = source.m_Transform.m_LocalPosition;
            t.m_LocalRotation = source.m_Transform.m_LocalRotation;
            t.m_LocalScale = source.m_Transform.m_LocalScale;
            if (parent != null) {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            foreach (Component c in source.m_Components) {
                if (c is Transform || c.m_Destroyed) {
                    continue;
                }
                Component copy = (Component)c.CloneObject();
                copy.ResetCloneState();
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.m_Transform.m_Children) {
                CloneHierarchy(child.gameObject, t, map);
            }
            return go;
        }

        /// Script fields that point into the original hierarchy now point into the copy; serialized containers get their own copy.
        static void RemapFields(Object target, Dictionary<Object, Object> map) {
            Assembly engine = typeof(Object).Assembly;
            // Only arrays and List<T> in public or [SerializeField] fields get their own copy,
            // with references remapped inside them. Unity's Instantiate also gives the copy its
            // own instances of nested serializable classes and remaps the references inside those,
            // but this loop does not descend into such fields.
            for (Type t = target.GetType(); t != null && t.Assembly != engine; t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    object value = f.GetValue(target);
                    Object o = value as Object;
                    Object mapped;
                    if (o != null) {
                        if (map.TryGetValue(o, out mapped)) {
                            f.SetValue(target, mapped);
                        }
                        continue;
                    }
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    Array array = value as Array;
                    if (array != null && serialized) {
                        Array copy = (Array)array.Clone();
                        if (typeof(Object).IsAssignableFrom(array.GetType().GetElementType())) {
                            for (int i = 0; i < copy.Length; i++) {
                                Object element = copy.GetValue(i) as Object;
                                if (element != null && map.TryGetValue(element, out mapped)) {
                                    copy.SetValue(mapped, i);
                                }
                            }
                        }
                        f.SetValue(target, copy);
                        continue;
                    }
                    IList list = value as IList;
                    if (list != null && serialized && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                        IList copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) {
                            Object element = item as Object;
                            copy.Add(element != null && map.TryGetValue(element, out mapped) ? mapped : item);
                        }
                        f.SetValue(target, copy);
                    }
                }
            }
        }
    }
}
