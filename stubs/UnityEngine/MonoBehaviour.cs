// Stands in for UnityEngine.MonoBehaviour: a script component driven by the player loop's messages.
using System;
using System.Collections;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool m_Awoken;
        internal bool m_EnableSent;
        internal bool m_Started;

        public bool useGUILayout { get; set; } = true;

        internal override void RefreshActivation() {
            if (m_Destroyed || m_GameObject == null) {
                return;
            }
            if (!m_Awoken) {
                if (!m_GameObject.activeInHierarchy) {
                    return;
                }
                m_Awoken = true;
                Engine.SendMessageTo(this, "Awake", null, false);
                if (m_Destroyed) {
                    return;
                }
            }
            bool want = enabled && m_GameObject.activeInHierarchy;
            if (want && !m_EnableSent) {
                m_EnableSent = true;
                Engine.SendMessageTo(this, "OnEnable", null, false);
            } else if (!want && m_EnableSent) {
                m_EnableSent = false;
                Engine.SendMessageTo(this, "OnDisable", null, false);
            }
        }

        internal override void ResetCloneState() {
            m_Awoken = false;
            m_EnableSent = false;
            m_Started = false;
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value) {
            object result = Engine.SendMessageTo(this, methodName, value == null ? null : new object[] { value }, false);
            IEnumerator routine = result as IEnumerator;
            if (routine == null) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) {
            Engine.StopCoroutines(this, c => c.m_MethodName == methodName);
        }

        public void StopCoroutine(IEnumerator routine) {
            Engine.StopCoroutines(this, c => c.m_Routine == routine);
        }

        public void StopAllCoroutines() {
            Engine.StopCoroutines(this, c => true);
        }

        /// <summary>
        /// Only the one-shot Invoke is here; this stub has none of Unity's InvokeRepeating or
        /// IsInvoking.
        /// </summary>
        public void Invoke(string methodName, float time) {
            Engine.AddInvoke(this, methodName, time);
        }

        public void CancelInvoke() {
            Engine.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName) {
            Engine.CancelInvoke(this, methodName);
        }

        public static void print(object message) {
            Debug.Log(message);
        }
    }
}
