/*
 * Maintains a tree of Unity-hosted controller nodes under one static GameRoot, keeping each node's
 * Children list and its sibling links in step, and activating or deactivating a subtree as it is
 * attached to or detached from an active parent. A node counts as active only while its parent
 * chain reaches Root. Each activation raises a shared static counter and records it as the node's
 * depth, and the per-frame passes walk children by sibling links, skipping those deeper than
 * GameRoot.GuiDepth(). An event goes to a node's OnEvent and then to its children until one
 * handles it, or is queued for RunPostUpdate while a consuming node blocks it. Removal and
 * replacement both go through the parent's ChangeSubState, and list-binding helpers subscribe to
 * node events so caller-owned lists track matching nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App2;
using ClientUpdate;
using Startup;
using UnityEngine;

namespace Core {
    public class ControlNode : ScreenContext {
        public ScriptControlProxy ScriptProxy;
        public Action<ControlNode> Deactivated;
        /// <summary>
        /// InsertChildAt, ChangeSubState and RemoveChildAtIndex keep this in step with the parent
        /// and sibling links below; the update and event walks follow the links, not this list.
        /// </summary>
        public List<ControlNode> Children = new List<ControlNode>();
        /// <summary>
        /// RunPostUpdate polls these timers; Deactivate logs and clears any that are still
        /// scheduled.
        /// </summary>
        public TimedCallbacks Timers = new TimedCallbacks();

        /// <summary>
        /// Shared by every node; EnsureRoot creates it once, and it is the only node that counts as
        /// active without a parent.
        /// </summary>
        protected static GameRoot Root;
        /// <summary>
        /// True only while TickGuarded is inside Tick.
        /// </summary>
        protected bool IsUpdating;

        /// <summary>
        /// Holds events that arrived while IsEventBlocked was true; it is created on first use and
        /// drained in RunPostUpdate.
        /// </summary>
        private List<PendingEvent> pendingEvents;
        /// <summary>
        /// Holds the counter value from this node's last activation; the child walks compare it
        /// against a maximum depth.
        /// </summary>
        private int depth;
        /// <summary>
        /// Activate increases this global counter by one, so a node activated later gets a higher
        /// depth.
        /// </summary>
        private static int activationLevel;
        private ControlNode parent;
        private ControlNode previousSibling;
        private ControlNode nextSibling;

        /// <summary>
        /// A child's Activate and Deactivate raise these on its parent; SyncChildList subscribes to
        /// them.
        /// </summary>
        private event Action<ControlNode> ChildActivated;
        private event Action<ControlNode> ChildDeactivated;
        /// <summary>
        /// The raisers below fire these on a node and all its descendants; the Bind helpers
        /// subscribe to them.
        /// </summary>
        private event Action<ScreenContext> StateEntered;
        private event Action<ScreenContext> StateExited;
        private event Action<ScreenContext> StateChanged;
        private event Action<ScreenContext> StateRemoved;

        public int GetDepth() {
            return this.depth;
        }

        private void SetDepth(int value) {
            this.depth = value;
        }

        public static int GetActivationLevel() {
            return ControlNode.activationLevel;
        }

        private static void SetActivationLevel(int value) {
            ControlNode.activationLevel = value;
        }

        public ControlNode GetParent() {
            return this.parent;
        }

        private void SetParent(ControlNode value) {
            this.parent = value;
        }

        public ControlNode GetPreviousSibling() {
            return this.previousSibling;
        }

        private void SetPreviousSibling(ControlNode value) {
            this.previousSibling = value;
        }

        public ControlNode GetNextSibling() {
            return this.nextSibling;
        }

        private void SetNextSibling(ControlNode value) {
            this.nextSibling = value;
        }

        public override void Awake() {
            base.Awake();
            // GameRoot is excluded because its own Awake runs inside EnsureRoot's AddComponent,
            // before Root is assigned, so calling EnsureRoot there would build a second root.
            if(!(this is GameRoot)) {
                EnsureRoot();
            }
            // A node stays disabled until Activate enables it.
            base.enabled = false;
        }

        public override void OnDestroy() {
            // A destroyed node still in the tree is detached, so its parent's list and sibling
            // links no longer reach it.
            if(this.GetParent() != null) {
                this.RemoveSelf();
            }
            base.OnDestroy();
        }

        public sealed override void OnDisable() {
            base.OnDisable();
        }

        public sealed override void OnEnable() {
            base.OnEnable();
        }

        public virtual void AddChild(ControlNode child) {
            this.InsertChildAt(child, this.Children.Count);
        }

        public virtual void InsertChildAt(ControlNode child, int index) {
            Logger.Info(LogCat.STATE, "add " + child.GetType().FullName + " to " + base.GetType().FullName, null);
            // Refuses a node whose parent chain already reaches Root.
            if(child.IsActive()) {
                Logger.Error("GuiState.AddChild('" + child + "'): state already active");
                return;
            }
            // An out-of-range index appends. The links are set before the list insert, while
            // Children[index] is still the node that will follow: with [A, B] and index 1, the
            // child gets prev A and next B, A.next and B.prev point to the child, and the list
            // becomes [A, child, B].
            index = Math.Min(this.Children.Count, index);
            child.SetNextSibling((index < this.Children.Count) ? this.Children[index] : null);
            child.SetPreviousSibling((index > 0) ? this.Children[index - 1] : null);
            if(index > 0)
                this.Children[index - 1].SetNextSibling(child);
            if(index < this.Children.Count)
                this.Children[index].SetPreviousSibling(child);
            this.Children.Insert(index, child);
            child.SetParent(this);
            // The child is activated and OnChildAdded runs only when this node is active;
            // otherwise the child waits until this subtree is activated.
            if(this.IsActive()) {
                child.Activate(null);
                this.OnChildAdded(child);
            }
        }

        public virtual void InsertChildBefore(ControlNode child, ControlNode before) {
            // If before is not a child, nothing is inserted and nothing is logged.
            for(int i = 0; i < this.Children.Count; i++) {
                if(this.Children[i] == before) {
                    this.InsertChildAt(child, i);
                    return;
                }
            }
        }

        protected List<ControlNode> OnChildRemoved(Type type) {
            List<ControlNode> list;
            // The root's result is filtered to ControlNode instances and each is attached here,
            // then list is bound to this node's child activation events. A null or empty result
            // gives an empty list.
            List<ScreenContext> states = Root.OnChildRemoved(type);
            if(states == null || states.Count == 0) {
                list = new List<ControlNode>();
            } else {
                list = states.OfType<ControlNode>().ToList();
                foreach(ControlNode current in list) {
                    this.AddChild(current);
                }
            }
            this.SyncChildList(list);
            return list;
        }

        public List<T> OnChildRemoved<T>(GameObject host) where T : ControlNode {
            // Attaches each behaviour Logger.GetBehaviours returns for host, then keeps the list
            // tracking this node's children of type T.
            List<T> list = Logger.GetBehaviours<T>(host);
            foreach(T current in list) {
                this.AddChild(current);
            }
            this.SyncChildList(list);
            return list;
        }

        public List<T> GetChildrenOfType<T>() where T : ControlNode {
            // This goes through the root query for typeof(T), so the matching nodes are attached
            // to this node as a side effect.
            return this.OnChildRemoved(typeof(T)).OfType<T>().ToList();
        }

        /// <summary>
        /// A missing singleton is logged and null is returned without adding a child.
        /// </summary>
        public T AddSingletonChild<T>() where T : ControlNode {
            // Takes the first match from the root query.
            ControlNode singletonNode = FindSingletonChild(typeof(T));
            if(singletonNode == null) {
                Logger.Error("ControlNode.AddSingletonNode: singleton node " + typeof(T).Name + " not found");
                return null;
            }
            this.AddChild(singletonNode);
            return singletonNode as T;
        }

        public static bool RaiseRootEvent(object eventArg, bool prepend = true) {
            // EnsureRoot must have run first; dispatch starts from Root at the current activation
            // level and may be queued.
            return Root.RaiseEvent(eventArg, prepend, true);
        }

        public void CreateScriptProxy() {
            // Activate and the child loop below call this again, so an existing proxy is kept.
            if(this.ScriptProxy != null) {
                return;
            }
            GameObject gameObject;
            // Root gets a proxy only when the debug flag is set, hosted on its own GameObject.
            // Every other node needs a parent proxy and gets a new GameObject under it, so the
            // proxies mirror the node tree.
            if(this == Root && Logger.IsFlagSet(DebugFlags.ShowUIInHierarchyBox)) {
                gameObject = base.gameObject;
            } else {
                if(this.GetParent() == null || this.GetParent().ScriptProxy == null) {
                    return;
                }
                gameObject = new GameObject(base.GetType().Name);
                gameObject.transform.parent = this.GetParent().ScriptProxy.transform;
            }
            this.ScriptProxy = gameObject.AddComponent(typeof(ScriptControlProxy)) as ScriptControlProxy;
            Logger.Assert(this.ScriptProxy != null);
            if(this.ScriptProxy != null) {
                this.ScriptProxy.ControlNode = this;
            }
            // Children that were waiting for this proxy now get theirs.
            foreach(ControlNode current in this.Children) {
                current.CreateScriptProxy();
            }
        }

        public ControlNode OnChildRemoved(Predicate<ControlNode> predicate) {
            // Returns the first matching child, or null when none matches.
            return this.Children.FirstOrDefault(child => predicate(child));
        }

        public virtual void PreUpdate() {
        }

        public ControlNode GetChildAt(int index) {
            return this.Children[index];
        }

        public virtual LoadingPhase GetLoadingPhase() {
            // A leaf reports FINISHED; a parent reports the lowest phase in its subtree, which
            // relies on the enum's declared order.
            LoadingPhase loadingPhase = LoadingPhase.FINISHED;
            foreach(ControlNode current in this.Children) {
                LoadingPhase childPhase = current.GetLoadingPhase();
                if(childPhase < loadingPhase) {
                    loadingPhase = childPhase;
                }
            }
            return loadingPhase;
        }

        public static GameRoot GetRoot() {
            return Root;
        }

        protected static ControlNode FindSingletonChild(Type type) {
            if(Root == null) {
                return null;
            }
            // Returns null when there is no root or the root query is empty; when there are
            // several matches, it logs and uses the first.
            List<ScreenContext> states = Root.OnChildRemoved(type);
            if(states == null || states.Count == 0) {
                return null;
            }
            if(states.Count > 1) {
                Logger.Error("ControlNode.GetSingletonNode: singleton node " + type.Name + " not unique, using first state found");
            }
            return states[0] as ControlNode;
        }

        public static void EnsureRoot() {
            if(Root != null) {
                return;
            }
            // The root object survives scene loads; it is activated only here, and later calls
            // return early.
            GameObject gameObject = new GameObject("_ControlRoot");
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            Root = gameObject.AddComponent(typeof(GameRoot)) as GameRoot;
            ((ControlNode)Root).Activate(null);
        }

        public virtual void TickGuarded() {
            this.IsUpdating = true;
            // The finally resets the flag even if Tick throws.
            try {
                this.Tick();
            } finally {
                this.IsUpdating = false;
            }
        }

        public void ForEachChildUpToDepth(Action<ControlNode> action, int maxDepth) {
            if(this.Children != null && this.Children.Count > 0) {
                // The walk follows sibling links rather than the list. A child that action removes
                // keeps its own links, so the walk can go on past it, and the parent check skips
                // nodes already detached.
                for(ControlNode child = this.Children[0]; child != null; child = child.GetNextSibling()) {
                    if(child.GetParent() != null && child.GetDepth() <= maxDepth) {
                        action(child);
                    }
                }
            }
        }

        public virtual void RunUpdate() {
            this.PreUpdate();
            // Children whose depth exceeds GameRoot.GuiDepth() are skipped, and so are their
            // subtrees.
            this.ForEachChildUpToDepth(child => child.RunUpdate(), GameRoot.GuiDepth());
        }

        public virtual void RunLateUpdate() {
            this.PreLateUpdate();
            this.ForEachChildUpToDepth(child => child.RunLateUpdate(), GameRoot.GuiDepth());
        }

        public bool RaiseEvent(object eventArg, bool prepend = true, bool queueIfBlocked = true) {
            // Passes the current activation level, so only children whose depth does not exceed it
            // receive the event.
            return this.RaiseEventAtLevel(eventArg, GetActivationLevel(), prepend, queueIfBlocked);
        }

        protected virtual bool RaiseEventAtLevel(object eventArg, int level, bool prepend = true, bool queueIfBlocked = true) {
            // Only the top call checks blocking, because the recursive dispatch passes
            // queueIfBlocked false. A blocked event is stored and false is returned.
            if(queueIfBlocked && this.IsEventBlocked(eventArg)) {
                if(this.pendingEvents == null) {
                    this.pendingEvents = new List<PendingEvent>();
                }
                this.pendingEvents.Add(new PendingEvent(eventArg, prepend));
                return false;
            }
            // A detached node other than Root drops the event.
            if(this != Root && this.GetParent() == null) {
                Logger.Warning("state " + base.GetType().Name + " disabled, suppressing event " + eventArg, null);
                return false;
            }
            bool handled = false;
            this.OnEvent(eventArg, ref handled);
            if(handled) {
                return true;
            }
            // The lambda captures handled, so once a child handles the event, the remaining
            // children are still visited but no longer called.
            Action<ControlNode> dispatch = child => {
                if(!handled) {
                    handled = child.RaiseEventAtLevel(eventArg, level, prepend, false);
                }
            };
            // With prepend, the last child gets the event first.
            if(prepend) {
                this.ForEachChildUpToDepthReverse(dispatch, level);
            } else {
                this.ForEachChildUpToDepth(dispatch, level);
            }
            return handled;
        }

        /// <summary>
        /// Fires StateEntered on this node, then on every descendant regardless of depth.
        /// </summary>
        protected internal void OnChildRemoved(ScreenContext state) {
            if(this.StateEntered != null) {
                this.StateEntered(state);
            }
            foreach(ControlNode child in this.Children) {
                child.OnChildRemoved(state);
            }
        }

        /// <summary>
        /// Propagates StateExited downward in the same way; the next two methods do this for
        /// StateChanged and StateRemoved.
        /// </summary>
        protected internal void RaiseStateExited(ScreenContext state) {
            if(this.StateExited != null) {
                this.StateExited(state);
            }
            foreach(ControlNode child in this.Children) {
                child.RaiseStateExited(state);
            }
        }

        protected internal void RaiseStateChanged(ScreenContext state) {
            if(this.StateChanged != null) {
                this.StateChanged(state);
            }
            foreach(ControlNode child in this.Children) {
                child.RaiseStateChanged(state);
            }
        }

        public void RaiseStateRemoved(ScreenContext state) {
            if(this.StateRemoved != null) {
                this.StateRemoved(state);
            }
            foreach(ControlNode child in this.Children) {
                child.RaiseStateRemoved(state);
            }
        }

        public void ForEachChildUpToDepthReverse(Action<ControlNode> action, int maxDepth) {
            if(this.Children != null && this.Children.Count > 0) {
                // Mirrors ForEachChildUpToDepth, starting at the last child and following previous
                // links.
                for(ControlNode child = this.Children[this.Children.Count - 1]; child != null; child = child.GetPreviousSibling()) {
                    if(child.GetParent() != null && child.GetDepth() <= maxDepth) {
                        action(child);
                    }
                }
            }
        }

        public void RunFixedUpdate() {
            this.OnFixedUpdate();
            this.ForEachChildUpToDepth(child => child.RunFixedUpdate(), GameRoot.GuiDepth());
        }

        public virtual void RunPostUpdate() {
            if(this.pendingEvents != null) {
                // RemoveAll drops each pending event that TryDispatchPending sent; still-blocked
                // events stay for the next pass.
                this.pendingEvents.RemoveAll(this.TryDispatchPending);
            }
            if(this.Timers != null) {
                this.Timers.Update();
            }
            // The order per node is pending events, timers, Tick, then children.
            this.Tick();
            this.ForEachChildUpToDepth(child => child.RunPostUpdate(), GameRoot.GuiDepth());
        }

        public bool IsActive() {
            // True for Root and for any node whose parent chain reaches Root; each call walks up
            // one step per ancestor.
            return this == Root || (this.GetParent() != null && this.GetParent().IsActive());
        }

        /// <summary>
        /// Returning true makes dispatch queue the event, both on this node and on any node
        /// reaching it through a chain of SceneState children.
        /// </summary>
        public virtual bool ConsumesEvent(object eventArg) {
            return false;
        }

        public virtual void PreLateUpdate() {
        }

        protected virtual void OnChildSwapped(ControlNode oldChild, ControlNode newChild) {
        }

        public virtual void OnChildAdded(ControlNode child) {
        }

        public virtual void OnChildRemoved(ControlNode child) {
        }

        /// <summary>
        /// An answered server command (i.GhostData) handed to its owner. Declared beside
        /// OnChildRemoved(ControlNode) so that a subclass's base.OnChildRemoved(child) with a node
        /// still resolves to the node overload.
        /// </summary>
        public virtual void OnChildRemoved(object q) {
        }

        public virtual void OnDeactivate() {
        }

        public virtual void OnActivate() {
        }

        public virtual void OnEvent(object eventArg, ref bool handled) {
        }

        /// <summary>
        /// Each level adds one '-' to the prefix.
        /// </summary>
        public void DumpTree(string indent = "") {
            Logger.Debug(indent + base.name);
            foreach(ControlNode current in this.Children) {
                current.DumpTree(indent + "-");
            }
        }

        /// <summary>
        /// Binds itemList to this node's StateEntered and StateRemoved, adding or removing entries
        /// of type T and running the optional callbacks, then passes the same list to the root's
        /// OnChildRemoved.
        /// </summary>
        public void BindStateListWithCallbacks<T>(List<T> itemList, Action<T> addAction, Action<T> removeAction) where T : ScreenContext {
            this.StateEntered += state => this.AddElement(state, itemList, addAction);
            this.StateRemoved += state => this.RemoveElement(state, itemList, removeAction);
            GetRoot().OnChildRemoved(itemList);
        }

        public void OnChildRemoved<T>(List<T> itemList) where T : ScreenContext {
            this.BindStateListWithCallbacks<T>(itemList, null, null);
        }

        public void SyncChildList<T>(List<T> itemList) where T : ScreenContext {
            // Hooks this node's child activation events, then refills itemList from the current
            // children of type T.
            this.ChildActivated += child => this.AddElement<T>(child, itemList, null);
            this.ChildDeactivated += child => this.RemoveElement<T>(child, itemList, null);
            itemList.Clear();
            itemList.AddRange(this.Children.OfType<T>());
        }

        public void BindChildListWithCallbacks<T>(List<T> itemList, Action<T> addAction, Action<T> removeAction) where T : ScreenContext {
            // Works like BindStateListWithCallbacks but uses StateChanged and StateExited, and
            // ends with the root's SyncChildList.
            this.StateChanged += state => this.AddElement(state, itemList, addAction);
            this.StateExited += state => this.RemoveElement(state, itemList, removeAction);
            GetRoot().SyncChildList(itemList);
        }

        public void BindChildList<T>(List<T> itemList) where T : ScreenContext {
            this.BindChildListWithCallbacks<T>(itemList, null, null);
        }

        public void RemoveAllChildren() {
            // Each removal takes index 0 out through ChangeSubState, so the loop ends when the
            // list is empty.
            while(this.Children.Count > 0) {
                this.RemoveChild(this.Children[0]);
            }
        }

        public void RemoveChild(ControlNode state) {
            string name = (state != null) ? state.GetType().Name : "null";
            Logger.Info(LogCat.STATE, "remove child " + name + " from " + base.GetType().Name, null);
            if(state != null) {
                // The removal goes through the child's own parent.
                state.ReplaceSelf(null);
            } else {
                object o = state;
                Logger.Error((o != null) ? ("ControlNode.RemoveChild: removing already destroyed object of type " + o.GetType().Name) : "ControlNode.RemoveChild: child is null ");
                int index = this.Children.IndexOf(state);
                if(index >= 0) {
                    this.RemoveChildAtIndex(index);
                }
            }
        }

        public void RemoveChildrenOfType<T>() {
            while(true) {
                // Searches again each time, because every removal shifts the list.
                ControlNode child = this.Children.Find(item => item is T);
                if(child == null) {
                    break;
                }
                this.RemoveChild(child);
            }
        }

        public virtual void RemoveSelf() {
            if(this.GetParent() == null) {
                Logger.Error("GuiState.RemoveSelf: '" + this + "' has no super state set");
                return;
            }
            this.GetParent().RemoveChild(this);
        }

        /// <summary>
        /// Passing null removes this node; otherwise replacing takes its slot.
        /// </summary>
        protected virtual void ReplaceSelf(ControlNode replacing) {
            if(this.GetParent() == null) {
                Logger.Error("ControlNode.ReplaceNode: ControlNode " + base.GetType().Name + " has no parent! Can not replace with " + ((replacing == null) ? "null" : replacing.GetType().Name));
                return;
            }
            this.GetParent().ChangeSubState(this, replacing);
        }

        protected virtual void Deactivate(ControlNode replacement) {
            // The steps run in this order: disable, hook, Deactivated callback with the
            // replacement, timer cleanup, the parent's ChildDeactivated, dropping four event
            // subscriptions, proxy destruction, then recursive deactivation of the children. The
            // parent link is still set here, which the ChildDeactivated step needs.
            base.enabled = false;
            this.OnDeactivate();
            if(this.Deactivated != null) {
                this.Deactivated(replacement);
            }
            if(!this.Timers.IsIdle()) {
                Logger.Error("GuiState " + base.GetType().Name + " with scheduled timers deactivated");
                this.Timers.ClearAll();
            }
            if(this.GetParent() != null && this.GetParent().ChildDeactivated != null) {
                this.GetParent().ChildDeactivated(this);
            }
            this.StateEntered = null;
            this.StateRemoved = null;
            this.ChildActivated = null;
            this.ChildDeactivated = null;
            this.CleanControlProxies();
            foreach(ControlNode current in this.Children.Where(item => item != null)) {
                current.Deactivate(null);
            }
        }

        protected virtual void Activate(ControlNode replaced) {
            // Each activation raises the shared counter: with the counter at 4, this node gets
            // depth 5.
            int level = GetActivationLevel() + 1;
            SetActivationLevel(level);
            this.SetDepth(level);
            base.enabled = true;
            // The snapshot is taken before OnActivate. A child added during OnActivate is already
            // activated by InsertChildAt, because this node is active by then, so only children
            // present beforehand are activated below.
            ControlNode[] children = this.Children.ToArray();
            this.OnActivate();
            // A node without a parent, such as Root at creation, stops after OnActivate.
            if(this.GetParent() == null) {
                return;
            }
            GameRoot.QueueDeferredComponent(this);
            if(this != Root && this.GetParent().ChildActivated != null) {
                this.GetParent().ChildActivated(this);
            }
            this.CreateScriptProxy();
            if(this.Children.Count > 0) {
                // Walks the siblings in order and skips nodes that are not in the snapshot.
                for(ControlNode nextNode = this.Children[0]; nextNode != null; nextNode = nextNode.GetNextSibling()) {
                    if(children.Contains(nextNode)) {
                        nextNode.Activate(null);
                    }
                }
            }
        }

        protected virtual void OnFixedUpdate() {
        }

        public virtual void Tick() {
        }

        private void ChangeSubState(ControlNode previousState, ControlNode nextState) {
            // Replacing a node with itself is allowed; any other replacement that is already
            // active is refused.
            if(nextState != null && nextState.IsActive() && previousState != nextState) {
                Logger.Error("GuiState.ChangeSubState('" + nextState + "'): state already active");
                return;
            }
            int index = this.Children.IndexOf(previousState);
            if(index < 0) {
                Logger.Error("GuiState.ChangeSubState('" + nextState + "'): previousState '" + previousState + "' not found");
                return;
            }
            // Deactivate runs while the parent link is still set. Clearing the link afterwards
            // makes the old node inactive, so RemoveAllChildren takes its children out without
            // deactivating them a second time.
            if(previousState.IsActive()) {
                previousState.Deactivate(nextState);
            }
            previousState.SetParent(null);
            previousState.RemoveAllChildren();
            if(nextState != null) {
                // The replacement inherits the old node's slot and links, its neighbours are
                // repointed to it, and its Activate receives the replaced node.
                nextState.SetNextSibling(this.Children[index].GetNextSibling());
                nextState.SetPreviousSibling(this.Children[index].GetPreviousSibling());
                this.Children[index] = nextState;
                if(index > 0)
                    this.Children[index - 1].SetNextSibling(nextState);
                if(index + 1 < this.Children.Count)
                    this.Children[index + 1].SetPreviousSibling(nextState);
                nextState.SetParent(this);
                if(this.IsActive()) {
                    nextState.Activate(previousState);
                }
            } else {
                this.RemoveChildAtIndex(index);
            }
            // These hooks run only on an active parent: OnChildRemoved(ControlNode) for a removal,
            // OnChildSwapped for a replacement.
            if(this.IsActive()) {
                if(nextState == null) {
                    this.OnChildRemoved(previousState);
                } else {
                    this.OnChildSwapped(previousState, nextState);
                }
            }
        }

        private void CleanControlProxies() {
            // A node without a proxy returns without visiting its children; otherwise the
            // descendants' proxies are destroyed first, then its own GameObject.
            if(this.ScriptProxy == null) {
                return;
            }
            foreach(ControlNode current in this.Children) {
                current.CleanControlProxies();
            }
            UnityEngine.Object.Destroy(this.ScriptProxy.gameObject);
            this.ScriptProxy = null;
        }

        private bool IsEventBlocked(object eventArg) {
            if(this.ConsumesEvent(eventArg)) {
                return true;
            }
            // Only SceneState children are consulted, and recursively.
            return this.Children.OfType<SceneState>().Any(state => ((ControlNode)state).IsEventBlocked(eventArg));
        }

        private void AddElement<T>(ScreenContext eventObject, List<T> accu, Action<T> addAction) where T : ScreenContext {
            T element = eventObject as T;
            if(element != null) {
                accu.Add(element);
                if(addAction != null) {
                    addAction(element);
                }
            }
        }

        private void RemoveElement<T>(ScreenContext eventObject, List<T> accu, Action<T> removeAction) where T : ScreenContext {
            T element = eventObject as T;
            // Uses a reference comparison: a null result, including anything not of type T, is
            // ignored.
            if(ReferenceEquals(element, null)) {
                return;
            }
            accu.Remove(element);
            if(removeAction != null) {
                removeAction(element);
            }
        }

        private void RemoveChildAtIndex(int index) {
            // With [A, B, C] and index 1, the list becomes [A, C], A.next becomes C and C.prev
            // becomes A; the removed node keeps its own links.
            this.Children.RemoveAt(index);
            if(index > 0)
                this.Children[index - 1].SetNextSibling((index < this.Children.Count) ? this.Children[index] : null);
            if(index < this.Children.Count)
                this.Children[index].SetPreviousSibling((index > 0) ? this.Children[index - 1] : null);
        }

        private bool TryDispatchPending(PendingEvent pending) {
            // It dispatches only when the event is not blocked, so RaiseEvent does not queue it
            // again while RemoveAll is running.
            if(!this.IsEventBlocked(pending.eventArg)) {
                this.RaiseEvent(pending.eventArg, pending.prepend, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds an event queued by RaiseEventAtLevel together with the prepend flag it was raised
        /// with.
        /// </summary>
        private struct PendingEvent {
            public object eventArg;
            public bool prepend;

            public PendingEvent(object eventArg, bool prepend) {
                this.eventArg = eventArg;
                this.prepend = prepend;
            }
        }
    }
}
