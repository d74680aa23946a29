// Stands in for the Unity player itself: the host's settings, the live object registry, the player loop and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        // Host settings.
        public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        public static bool IsEditor;
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        public static string AssetsPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        public static int ScreenWidth = 1024;
        public static int ScreenHeight = 768;
        public static float FixedDeltaTime = 1f / 30f;
        public static SystemLanguage Language = SystemLanguage.English;
        public static TextWriter Log = Console.Out;

        /// Builds a scene's objects by name; called by Application.LoadLevel once the old scene is gone.
        public static Action<string> SceneBuilder;

        /// Scene names in build order: Application.loadedLevel and OnLevelWasLoaded use the index here (unknown names are appended).
        public static readonly List<string> Scenes = new List<string>();

        /// URLs passed to Application.OpenURL, in order.
        public static readonly List<string> OpenedUrls = new List<string>();

        /// False once Application.Quit() ran.
        public static bool Running = true;

        // Live objects.
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<ScriptableObject> s_Assets = new List<ScriptableObject>();

        // Frame state.
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
        static string s_PendingLevel;
        static bool s_PendingAdditive;
        static float s_FixedTimeDebt;
        static bool s_InStep;
        static bool s_QuitPending;

        internal static float s_Time;
        internal static float s_RealTime;
        internal static float s_DeltaTime;
        internal static float s_TimeScale = 1f;
        internal static int s_FrameCount;
        internal static string s_LoadedLevelName = "";
        internal static int s_LoadedLevel;

        static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<string, Type> s_TypeCache = new Dictionary<string, Type>();

        sealed class PendingInvoke {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
        }

        /// Runs one frame of the player loop.
        public static void Step() {
            s_InStep = true;
            WWW.WaitForInFlight(2000);
            // Frame length is fixed here rather than measured as in Unity. Each step, game time
            // advances by FixedDeltaTime times timeScale, and real time advances by
            // FixedDeltaTime, however long the wall clock took. At 1/30 s and timeScale 0.5, a
            // step adds about 0.0167 s of game time.
            s_DeltaTime = FixedDeltaTime * s_TimeScale;
            s_Time += s_DeltaTime;
            s_RealTime += FixedDeltaTime;
            Input.BeginFrame();

            foreach (MonoBehaviour b in s_Behaviours.ToArray()) {
                if (IsLive(b) && !b.m_Started) {
                    b.m_Started = true;
                    IEnumerator routine = SendMessageTo(b, "Start", null, false) as IEnumerator;
                    if (routine != null && IsLive(b)) {
                        StartCoroutine(b, routine, "Start");
                    }
                }
            }

            // Unity runs FixedUpdate as often as elapsed time demands, but here the debt grows
            // only by the fixed frame length. At timeScale 1 that gives exactly one FixedUpdate
            // per step. At 0.5 it gives one every second step: the debt is 1/60 after the first
            // step and 2/60 after the second, which passes the 0.999 tolerance, and that tolerance
            // absorbs float rounding.
            s_FixedTimeDebt += s_DeltaTime;
            while (FixedDeltaTime > 0f && s_FixedTimeDebt >= FixedDeltaTime * 0.999f) {
                s_FixedTimeDebt -= FixedDeltaTime;
                SendToStarted("FixedUpdate");
                ResumeCoroutines(typeof(WaitForFixedUpdate));
            }
            SendToStarted("Update");
            RunInvokes();
            ResumeCoroutines(null);
            SendToStarted("LateUpdate");
            SendToStarted("OnRenderObject");

            GUI.BeginFrame();
            // OnGUI runs once per step, whereas Unity calls it several times a frame, for layout
            // and for each input event.
            SendToStarted("OnGUI");
            GUI.EndFrame();

            ResumeCoroutines(typeof(WaitForEndOfFrame));
            RunPendingDestroys();
            if (s_PendingLevel != null) {
                string level = s_PendingLevel;
                s_PendingLevel = null;
                LoadLevelNow(level, s_PendingAdditive);
            }
            Input.EndFrame();
            s_FrameCount++;
            s_InStep = false;
            if (s_QuitPending) {
                s_QuitPending = false;
                Quit();
            }
        }

        /// Destroys every object and clears the engine's state so a new run can start in the same process.
        public static void Reset() {
            foreach (GameObject go in s_GameObjects.ToArray()) {
                if (go.transform.parent == null) {
                    DestroyNow(go);
                }
            }
            foreach (ScriptableObject so in s_Assets.ToArray()) {
                DestroyNow(so);
            }
            // The last run's requests reach the server before the next run starts.
            WWW.WaitForInFlight(2000);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Assets.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroys.Clear();
            s_PendingLevel = null;
            s_FixedTimeDebt = 0f;
            s_InStep = false;
            s_QuitPending = false;
            s_Time = 0f;
            s_RealTime = 0f;
            s_DeltaTime = 0f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_LoadedLevelName = "";
            s_LoadedLevel = 0;
            OpenedUrls.Clear();
            Running = true;
            Screen.ResetState();
            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.identity;
            Input.Reset();
            GUI.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
        }

        /// Sends a message to every live, active and enabled behaviour (e.g. "OnApplicationPause" with true).
        public static void Broadcast(string methodName, params object[] args) {
            foreach (MonoBehaviour b in s_Behaviours.ToArray()) {
                if (IsLive(b)) {
                    SendMessageTo(b, methodName, args != null && args.Length > 0 ? args : null, false);
                }
            }
        }

        static bool IsLive(MonoBehaviour b) {
            return !b.m_Destroyed && b.m_EnableSent;
        }

        static void SendToStarted(string methodName) {
            foreach (MonoBehaviour b in s_Behaviours.ToArray()) {
                if (IsLive(b) && b.m_Started) {
                    SendMessageTo(b, methodName, null, false);
                }
            }
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go) {
            s_GameObjects.Add(go);
        }

        internal static void RegisterBehaviour(MonoBehaviour b) {
            s_Behaviours.Add(b);
        }

        internal static void RegisterAsset(ScriptableObject so) {
            s_Assets.Add(so);
        }

        internal static void UnregisterAsset(ScriptableObject so) {
            s_Assets.Remove(so);
        }

        internal static GameObject[] LiveGameObjects() {
            return s_GameObjects.ToArray();
        }

        /// Objects of a type for FindObjectsOfType: game objects and their components on active objects, and script assets.
        internal static List<Object> FindLive(Type type) {
            List<Object> found = new List<Object>();
            foreach (GameObject go in s_GameObjects) {
                if (!go.activeInHierarchy) {
                    continue;
                }
                if (type.IsInstanceOfType(go)) {
                    found.Add(go);
                }
                foreach (Component c in go.m_Components) {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) {
                        found.Add(c);
                    }
                }
            }
            foreach (ScriptableObject so in s_Assets) {
                if (type.IsInstanceOfType(so)) {
                    found.Add(so);
                }
            }
            return found;
        }

        /// A non-abstract type with this simple name deriving from baseType, from any loaded assembly.
        internal static Type FindTypeByName(string name, Type baseType) {
            string key = baseType.FullName + ":" + name;
            Type found;
            if (s_TypeCache.TryGetValue(key, out found)) {
                return found;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                Type[] types;
                try {
                    types = assembly.GetTypes();
                } catch (ReflectionTypeLoadException e) {
                    types = e.Types;
                }
                foreach (Type t in types) {
                    if (t != null && t.Name == name && !t.IsAbstract && baseType.IsAssignableFrom(t)) {
                        found = t;
                        break;
                    }
                }
                if (found != null) {
                    break;
                }
            }
            if (found != null) {
                s_TypeCache[key] = found;
            }
            return found;
        }

        // ---- messages ----

        /// The method a message of that name reaches on this type: any access level, declared on the type or a base script type.
        static MethodInfo FindMethod(Type type, string name, int argc) {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + argc;
            MethodInfo result;
            if (s_MethodCache.TryGetValue(key, out result)) {
                return result;
            }
            MethodInfo exact = null;
            MethodInfo noArgs = null;
            Assembly engine = typeof(Engine).Assembly;
            for (Type t = type; t != null && t.Assembly != engine; t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name != name || m.ContainsGenericParameters) {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == argc && exact == null) {
                        exact = m;
                    } else if (count == 0 && noArgs == null) {
                        noArgs = m;
                    }
                }
                if (exact != null) {
                    break;
                }
            }
            result = exact ?? noArgs;
            s_MethodCache[key] = result;
            return result;
        }

        internal static bool HasMessage(Object target, string methodName, object[] args) {
            return FindMethod(target.GetType(), methodName, args == null ? 0 : args.Length) != null;
        }

        /// Calls the named method on target if it has one; an exception it throws is logged, not passed on.
        internal static object SendMessageTo(Object target, string methodName, object[] args, bool requireReceiver) {
            MethodInfo m = FindMethod(target.GetType(), methodName, args == null ? 0 : args.Length);
            if (m == null) {
                if (requireReceiver) {
                    Debug.LogError("SendMessage " + methodName + " has no receiver!");
                }
                return null;
            }
            try {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e, target);
            } catch (ArgumentException e) {
                Debug.LogException(e, target);
            }
            return null;
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            c.m_MethodName = methodName;
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c) {
            bool more;
            try {
                more = c.m_Routine.MoveNext();
            } catch (Exception e) {
                Debug.LogException(e, c.m_Owner);
                more = false;
            }
            if (!more) {
                c.m_Done = true;
                return;
            }
            object current = c.m_Routine.Current;
            c.m_YieldFrame = s_FrameCount;
            WaitForSeconds seconds = current as WaitForSeconds;
            if (seconds != null) {
                c.m_WakeTime = s_Time + seconds.m_Seconds;
            }
            IEnumerator nested = current as IEnumerator;
            if (nested != null) {
                current = StartCoroutine(c.m_Owner, nested, null);
            }
            c.m_Waiting = current;
        }

        /// Resumes coroutines waiting on the given kind of yield (null: the per-frame ones after Update).
        static void ResumeCoroutines(Type phase) {
            foreach (Coroutine c in s_Coroutines.ToArray()) {
                if (c.m_Done) {
                    continue;
                }
                if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy) {
                    c.m_Done = true;
                    continue;
                }
                if (IsReady(c, phase)) {
                    Advance(c);
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static bool IsReady(Coroutine c, Type phase) {
            object w = c.m_Waiting;
            if (w is WaitForEndOfFrame || w is WaitForFixedUpdate) {
                return w.GetType() == phase;
            }
            if (phase != null || c.m_YieldFrame == s_FrameCount) {
                return false;
            }
            if (w is WaitForSeconds) {
                return s_Time >= c.m_WakeTime;
            }
            Coroutine other = w as Coroutine;
            if (other != null) {
                return other.m_Done;
            }
            WWW www = w as WWW;
            if (www != null) {
                return www.isDone;
            }
            return true;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match) {
            foreach (Coroutine c in s_Coroutines) {
                if (c.m_Owner == (object)owner && match(c)) {
                    c.m_Done = true;
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay) {
            PendingInvoke invoke = new PendingInvoke();
            invoke.Owner = owner;
            invoke.Method = methodName;
            invoke.Due = s_Time + delay;
            s_Invokes.Add(invoke);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName) {
            s_Invokes.RemoveAll(i => i.Owner == (object)owner && (methodName == null || i.Method == methodName));
        }

        static void RunInvokes() {
            foreach (PendingInvoke invoke in s_Invokes.ToArray()) {
                if (invoke.Owner.m_Destroyed) {
                    s_Invokes.Remove(invoke);
                    continue;
                }
                if (s_Time < invoke.Due || !s_Invokes.Contains(invoke)) {
                    continue;
                }
                s_Invokes.Remove(invoke);
                if (invoke.Owner.gameObject.activeInHierarchy) {
                    SendMessageTo(invoke.Owner, invoke.Method, null, false);
                }
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay) {
            s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, s_Time + delay));
        }

        static void RunPendingDestroys() {
            bool any = true;
            while (any) {
                any = false;
                foreach (KeyValuePair<Object, float> pending in s_PendingDestroys.ToArray()) {
                    if (pending.Value <= s_Time) {
                        s_PendingDestroys.Remove(pending);
                        any = true;
                        if (!pending.Key.m_Destroyed) {
                            DestroyNow(pending.Key);
                        }
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj) {
            if (obj.m_Destroyed) {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null) {
                DestroyGameObject(go);
                return;
            }
            Component component = obj as Component;
            if (component != null) {
                if (component is Transform) {
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour mb = component as MonoBehaviour;
                if (mb != null) {
                    if (mb.m_EnableSent) {
                        mb.m_EnableSent = false;
                        SendMessageTo(mb, "OnDisable", null, false);
                    }
                    if (mb.m_Awoken) {
                        SendMessageTo(mb, "OnDestroy", null, false);
                    }
                    s_Behaviours.Remove(mb);
                }
                if (component.m_GameObject != null) {
                    component.m_GameObject.m_Components.Remove(component);
                }
                component.OnEngineDestroy();
                return;
            }
            obj.OnEngineDestroy();
        }

        static void DestroyGameObject(GameObject go) {
            if (go.m_Destroying) {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            go.CollectTree(tree);
            foreach (GameObject g in tree) {
                g.m_Destroying = true;
            }
            foreach (GameObject g in tree) {
                foreach (Component c in g.m_Components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_EnableSent && !mb.m_Destroyed) {
                        mb.m_EnableSent = false;
                        SendMessageTo(mb, "OnDisable", null, false);
                    }
                }
            }
            foreach (GameObject g in tree) {
                foreach (Component c in g.m_Components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_Awoken && !mb.m_Destroyed) {
                        SendMessageTo(mb, "OnDestroy", null, false);
                    }
                }
            }
            Transform parent = go.transform.m_Parent;
            if (parent != null) {
                parent.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
            }
            foreach (GameObject g in tree) {
                foreach (Component c in g.m_Components) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) {
                        s_Behaviours.Remove(mb);
                    }
                    c.OnEngineDestroy();
                }
                g.OnEngineDestroy();
                s_GameObjects.Remove(g);
            }
        }

        // ---- application ----

        internal static void RequestLevel(string name, bool additive = false) {
            s_PendingLevel = name;
            s_PendingAdditive = additive;
        }

        static void LoadLevelNow(string name, bool additive) {
            foreach (GameObject go in s_GameObjects.ToArray()) {
                if (!additive && !go.m_Destroyed && go.transform.m_Parent == null && !go.m_KeepOnLoad) {
                    DestroyNow(go);
                }
            }
            // A name missing from Scenes is added and then loaded, whereas Unity logs an error and
            // loads nothing for a level that is not in the build settings. For example, with
            // Scenes empty, loading "Menu" gives it index 0.
            int index = Scenes.IndexOf(name);
            if (index < 0) {
                Scenes.Add(name);
                index = Scenes.Count - 1;
            }
            s_LoadedLevelName = name;
            s_LoadedLevel = index;
            if (SceneBuilder != null) {
                SceneBuilder(name);
            }
            Broadcast("OnLevelWasLoaded", index);
        }

        /// As in Unity, a quit asked for during a frame happens at its end.
        internal static void Quit() {
            // IsEditor is not consulted, so OnApplicationQuit is broadcast and Running is cleared
            // even in editor mode; Unity ignores Application.Quit in the editor.
            if (s_InStep) {
                s_QuitPending = true;
                return;
            }
            Broadcast("OnApplicationQuit");
            Running = false;
        }
    }
}
