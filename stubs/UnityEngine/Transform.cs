// Stands in for UnityEngine.Transform: the hierarchy node with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() {
        }

        public Transform parent {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent) {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays) {
            if (parent == m_Parent) {
                return;
            }
            if (parent != null && parent.IsChildOf(this)) {
                Debug.LogError("Cannot make '" + name + "' a child of its own descendant '" + parent.name + "'.");
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (m_Parent != null) {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if (parent != null) {
                parent.m_Children.Add(this);
            }
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent != null ? parent.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            gameObject.RefreshActivationTree();
        }

        static float Divide(float a, float b) {
            return b == 0f ? 0f : a / b;
        }

        public Transform root {
            get {
                Transform t = this;
                while (t.m_Parent != null) {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount {
            get { return m_Children.Count; }
        }

        /// <summary>
        /// An index out of range throws List's ArgumentOutOfRangeException here. Unity throws a
        /// UnityException ("Transform child out of bounds").
        /// </summary>
        public Transform GetChild(int index) {
            return m_Children[index];
        }

        public IEnumerator GetEnumerator() {
            return m_Children.ToArray().GetEnumerator();
        }

        /// Finds a descendant by name or by a relative path of names separated by '/'.
        public Transform Find(string name) {
            Transform t = this;
            foreach (string part in name.Split('/')) {
                if (part.Length == 0) {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in t.m_Children) {
                    if (child.gameObject.name == part) {
                        next = child;
                        break;
                    }
                }
                if (next == null) {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) {
            return Find(name);
        }

        public bool IsChildOf(Transform parent) {
            for (Transform t = this; t != null; t = t.m_Parent) {
                if (t == parent) {
                    return true;
                }
            }
            return false;
        }

        public void DetachChildren() {
            foreach (Transform child in m_Children.ToArray()) {
                child.parent = null;
            }
        }

        public Vector3 localPosition {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position {
            get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
            set { m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation {
            get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
            set { m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Multiplies the parent's scale per axis and ignores rotation. Unity builds this from the
        /// combined rotation-and-scale matrix, so the two differ under a rotated parent with
        /// non-uniform scale.
        /// </summary>
        public Vector3 lossyScale {
            get {
                if (m_Parent == null) {
                    return m_LocalScale;
                }
                Vector3 p = m_Parent.lossyScale;
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 scaled = new Vector3(point.x * m_LocalScale.x, point.y * m_LocalScale.y, point.z * m_LocalScale.z);
            Vector3 inParent = m_LocalPosition + m_LocalRotation * scaled;
            return m_Parent != null ? m_Parent.TransformPoint(inParent) : inParent;
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 inParent = m_Parent != null ? m_Parent.InverseTransformPoint(point) : point;
            Vector3 local = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
            return new Vector3(Divide(local.x, m_LocalScale.x), Divide(local.y, m_LocalScale.y), Divide(local.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction) {
            return rotation * direction;
        }

        public Matrix4x4 localToWorldMatrix {
            get {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
            }
        }

        public Matrix4x4 worldToLocalMatrix {
            get { return Matrix4x4.Inverse(localToWorldMatrix); }
        }

        public void LookAt(Transform target) {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Transform target, Vector3 worldUp) {
            LookAt(target.position, worldUp);
        }

        public void LookAt(Vector3 worldPosition) {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f) {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) {
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void Translate(Vector3 translation) {
            position = position + TransformDirection(translation);
        }
    }
}
