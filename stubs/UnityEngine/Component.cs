// Stands in for UnityEngine.Component: a part of a GameObject, with lookups and messages forwarded to it.
using System;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject m_GameObject;

        public GameObject gameObject {
            get { return m_GameObject; }
        }

        public Transform transform {
            get { return m_GameObject != null ? m_GameObject.transform : null; }
        }

        public string tag {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        internal override string GetName() {
            return m_GameObject != null ? m_GameObject.name : base.GetName();
        }

        internal override void SetName(string value) {
            if (m_GameObject != null) {
                m_GameObject.name = value;
            } else {
                base.SetName(value);
            }
        }

        /// Brings the engine's Awake/OnEnable/OnDisable state in line with active and enabled flags.
        internal virtual void RefreshActivation() {
        }

        /// Resets per-instance engine state on a fresh clone made by Instantiate.
        internal virtual void ResetCloneState() {
        }

        /// <summary>
        /// Plain string comparison: a tag that is not defined just gives false here, whereas
        /// Unity's CompareTag reports that the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) {
            return m_GameObject.tag == tag;
        }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public Component[] GetComponentsInChildren(Type type) { return m_GameObject.GetComponentsInChildren(type); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
        public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }

        public Renderer renderer { get { return m_GameObject.renderer; } }
        public Camera camera { get { return m_GameObject.camera; } }
        public Collider collider { get { return m_GameObject.collider; } }
        public Rigidbody rigidbody { get { return m_GameObject.rigidbody; } }
        public AudioSource audio { get { return m_GameObject.audio; } }
        public Animation animation { get { return m_GameObject.animation; } }
        public GUIText guiText { get { return m_GameObject.guiText; } }
        public GUITexture guiTexture { get { return m_GameObject.guiTexture; } }
    }
}
