/*
 * Keeps a tree of singleton scene states, each a component on its own GameObject under a
 * persistent "_States" container, and changes, stacks and enables them. FindSingletonChild and the
 * TickGuarded family create a state on first use. RequestStateChange swaps a state for another
 * under the same parent, and PreUpdate stacks one as a child. Each state can queue scene, bundle
 * and post-action requests with a shared ResourceLoader. Loader callbacks update each request's
 * status, and CheckRequestsCompleted then ends in OnAllLoaded or in a LoadErrors report. Input
 * events go to the base node first, then to the active GuiLayout substate, then to the virtual key
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Configuration;
using App2;
using Core;
using Logger = Core.Logger;

namespace Startup {
  /// <summary>
  /// Base for all scene states; subclasses override the virtual hooks near the end of the class and
  /// use the loading and state-change helpers.
  /// </summary>
  public abstract class SceneState : ControlNode {
    /// <summary>
    /// When true, UpdateActivePath reports this state as active even when none of its children are
    /// on the active path.
    /// </summary>
    public bool KeepActive = false;
    /// <summary>
    /// Optional shared observer; every call to it below is skipped while it is null.
    /// </summary>
    public static IStateObserver StateObserver;
    private bool propagatesEnable = false;
    private bool startedDisabled = false;
    /// <summary>
    /// Set on a parent state by RegisterTargetHandler and consumed, together with targetPredicate,
    /// by OnChildSwapped.
    /// </summary>
    private Action<SceneState> targetHandler = null;
    private Predicate<SceneState> targetPredicate = null;
    /// <summary>
    /// Shared by every DisableRecursive call, so whichever node sets it last controls whether
    /// sibling loops further up keep going.
    /// </summary>
    private static bool disableHalted = false;
    private bool onActivePath = false;
    private bool lateEnabled = false;
    /// <summary>
    /// Returned by GetNextSibling; event, activation and reset calls are forwarded to it when it is
    /// not null.
    /// </summary>
    private GuiLayout activeSubstate = null;
    private bool transitioning = false;
    /// <summary>
    /// Created lazily by FindSingletonChild and kept across scene loads with DontDestroyOnLoad.
    /// </summary>
    private static GameObject statesContainer = null;
    /// <summary>
    /// True only while ReplaceSelf runs, so RegisterTargetHandler defers its handler instead of
    /// firing it during a swap.
    /// </summary>
    protected bool IsChangingSubstate = false;
    public bool IgnoreEscapeEvents = false;
    public bool ShouldReload = false;
    /// <summary>
    /// The state this one replaced, or null if the previous node was not a SceneState; cleared on
    /// Deactivate.
    /// </summary>
    public SceneState EnteredFromState = null;
    private bool propagatesDisable = false;
    /// <summary>
    /// Null whenever nothing is queued; TryAddRequest creates it, and completion, error reporting
    /// and Deactivate reset it to null.
    /// </summary>
    private List<ResourceRequest> resourceRequests = null;
    private static bool enableHalted = false;

    public static bool GetDepth() {
      return SceneState.disableHalted;
    }

    private static void SetDisableHalted(bool q) {
      SceneState.disableHalted = q;
    }

    public static bool GetActivationLevel() {
      return SceneState.enableHalted;
    }

    private static void SetEnableHalted(bool q) {
      SceneState.enableHalted = q;
    }

    public bool GetParent() {
      return this.onActivePath;
    }

    private void SetOnActivePath(bool q) {
      this.onActivePath = q;
    }

    public bool GetPreviousSibling() {
      return this.lateEnabled;
    }

    private void SetLateEnabled(bool q) {
      this.lateEnabled = q;
    }

    public GuiLayout GetNextSibling() {
      return this.activeSubstate;
    }

    private void SetActiveSubstate(GuiLayout q) {
      this.activeSubstate = q;
    }

    public bool GetChildrenOfType() {
      return this.transitioning;
    }

    protected void SetTransitioning(bool q) {
      this.transitioning = q;
    }

    public static GameObject AddSingletonChild() {
      return SceneState.statesContainer;
    }

    private static void SetStatesContainer(GameObject q) {
      SceneState.statesContainer = q;
    }

    protected bool CreateScriptProxy() {
      return ControlNode.Root.ConsumesEvent(this);
    }

    protected void SetRegistered(bool q) {
      ControlNode.Root.SetScreenLock(this, q);
    }

    public override void Awake() {
      // The enabled flag has to be read before base.Awake runs; only states that start enabled
      // schedule GetRoot here.
      this.startedDisabled = !base.enabled;
      base.Awake();
      UnityEngine.Object.DontDestroyOnLoad(this);
      if (!this.startedDisabled) {
        ControlNode.Root.Timers.A(new Action(this.GetRoot), 1);
      }
    }

    /// <summary>
    /// Returns the smallest LoadingPhase value among this state's pending requests and the base
    /// node's own phase, starting from FINISHED. Scene and bundle requests count as BUNDLES, and
    /// post actions count as POSTACTIONS.
    /// </summary>
    public override LoadingPhase GetLoadingPhase() {
      LoadingPhase loadingPhase = LoadingPhase.FINISHED;
      if (this.resourceRequests != null) {
        foreach (ResourceRequest request in this.resourceRequests) {
          if (request.Status == ResourceRequest.State.PENDING) {
            LoadingPhase result;
            switch (request.Kind) {
            case ResourceKind.Scene:
            case ResourceKind.Bundle:
              result = LoadingPhase.BUNDLES;
              break;
            case ResourceKind.PostAction:
              result = LoadingPhase.POSTACTIONS;
              break;
            default:
              Logger.j();
              result = LoadingPhase.FINISHED;
              break;
            }
            if (result < loadingPhase) {
              loadingPhase = result;
            }
          }
        }
      }
      LoadingPhase loadingPhase2 = base.GetLoadingPhase();
      if (loadingPhase2 < loadingPhase) {
        loadingPhase = loadingPhase2;
      }
      return loadingPhase;
    }

    public override void PreLateUpdate() {
      // Runs RunUpdate only once per activation, because RunUpdate sets lateEnabled and Deactivate
      // clears it. It also waits until the whole tree from the root reports FINISHED.
      if (!this.GetPreviousSibling() && ControlNode.GetRoot().GetLoadingPhase() == LoadingPhase.FINISHED) {
        this.RunUpdate();
      }
    }

    protected override void OnChildSwapped(ControlNode q, ControlNode r) {
      // Without a registered handler, child swaps are ignored.
      if (this.targetHandler == null) {
        return;
      }
      // If the new child is not a SceneState, the predicate receives null.
      SceneState state = r as SceneState;
      if (!this.targetPredicate.Invoke(state)) {
        return;
      }
      Action<SceneState> action = this.targetHandler;
      // Both fields are cleared before the handler runs, so the handler can register a new pair
      // without tripping the "already set" check.
      this.targetHandler = null;
      this.targetPredicate = null;
      action.Invoke(state);
    }

    public override void OnDestroy() {
      base.OnDestroy();
      // Schedules GetRoot again after destruction, so the persistent companion states are checked
      // once more.
      ControlNode.Root.Timers.A(new Action(this.GetRoot));
    }

    /// <summary>
    /// Clears the substate and every public GuiLayout field before the base deactivation.
    /// </summary>
    public override void OnDeactivate() {
      this.SetActiveSubstate(null);
      this.SetTransitioning(false);
      SceneState.ResetFields(this);
      ResourceLoader.A(this);
      base.OnDeactivate();
    }

    public override void OnEvent(object q, ref bool r) {
      // Each stage returns as soon as r is true. A consumed event never reaches the later stages.
      base.OnEvent(q, ref r);
      if (r) {
        return;
      }
      if (this.GetNextSibling() != null) {
        this.GetNextSibling().A(q, ref r);
        if (r) {
          return;
        }
      }
      EscapeKeyBinding escapeBinding = q as EscapeKeyBinding;
      if (escapeBinding != null) {
        // Escape is offered to the OnChildRemoved(ref bool) hook only when this state has no
        // children or ignores escape. Otherwise execution falls through to the key-binding checks.
        if (this.Children.Count == 0 || this.IgnoreEscapeEvents) {
          this.OnChildRemoved(ref r);
          if (r) {
            Logger.A(LogCat.STATE, "consumed state esc event: " + this);
          }
          return;
        }
      }
      KeyBinding keyBinding = q as KeyBinding;
      if (keyBinding != null) {
        this.HandleTypedEvent(ref r);
        return;
      }
      KeyCodeBinding keyCodeBinding = q as KeyCodeBinding;
      if (keyCodeBinding != null) {
        this.HandleSecondaryEvent(ref r);
      }
    }

    protected override void ReplaceSelf(ControlNode q) {
      // The flag brackets the base swap so that RegisterTargetHandler calls made during the swap
      // are deferred.
      this.IsChangingSubstate = true;
      base.ReplaceSelf(q);
      this.IsChangingSubstate = false;
    }

    protected override void Deactivate(ControlNode q) {
      if (SceneState.StateObserver != null) {
        SceneState.StateObserver.C(this);
      }
      base.Deactivate(q);
      // Resets the per-activation data: substate, origin state, the once-only late-enable flag,
      // queued requests and the root screen lock.
      this.SetActiveSubstate(null);
      this.EnteredFromState = null;
      this.SetLateEnabled(false);
      this.resourceRequests = null;
      ControlNode.Root.SetScreenLock(this, false);
    }

    protected override void Activate(ControlNode q) {
      // Recorded before base.Activate, so overrides running inside the activation can already read
      // EnteredFromState.
      this.EnteredFromState = (q as SceneState);
      base.Activate(q);
      if (this.GetNextSibling() != null) {
        this.GetNextSibling().a();
      }
    }

    protected override void OnFixedUpdate() {
      base.OnFixedUpdate();
      if (this.resourceRequests == null) {
        return;
      }
      // Walks the queued requests and moves each PENDING one to STOPPED before calling the loader
      // for it. An unknown kind logs and aborts the rest of the walk.
      ResourceLoader loader = SceneState.TickGuarded<ResourceLoader>();
      foreach (ResourceRequest request in this.resourceRequests) {
        if (request.Status != ResourceRequest.State.PENDING) {
          continue;
        }
        switch (request.Kind) {
        case ResourceKind.Scene:
          request.Status = ResourceRequest.State.STOPPED;
          loader.a(this, request.Name);
          break;
        case ResourceKind.Bundle:
          request.Status = ResourceRequest.State.STOPPED;
          loader.A(this, request.Name);
          break;
        case ResourceKind.PostAction:
          request.Status = ResourceRequest.State.STOPPED;
          loader.A(request.PostActionCallback);
          break;
        default:
          Logger.A("invalid enum value " + request.Kind);
          return;
        }
      }
    }

    /// <summary>
    /// Fetches or creates the singleton of T and appends it as a child; AddChildStateAt inserts it
    /// at index q instead.
    /// </summary>
    public T PreUpdate<T>() where T : SceneState {
      T t = SceneState.TickGuarded<T>();
      base.AddChild(t);
      return t;
    }

    public T AddChildStateAt<T>(int q) where T : SceneState {
      T t = SceneState.TickGuarded<T>();
      this.InsertChildAt(t, q);
      return t;
    }

    public void QueuePostLoadingAction(string q, Callbacks.Callback r) {
      ResourceRequest request = new ResourceRequest {
        Name = q,
        Kind = ResourceKind.PostAction,
        PostActionCallback = r
      };
      // Requests are compared by name and kind only, so a second post action with the same name is
      // rejected even after the first has finished.
      if (!this.TryAddRequest(request)) {
        Logger.A("AddPostLoadingAction(" + q + "): action already added");
        return;
      }
      // The two delegates capture this request object, so the finish or failure callback updates
      // the very entry that sits in the list.
      SceneState.TickGuarded<ResourceLoader>().A(this, q, r, delegate() {
        this.HandleRequestFinished(request);
      }, delegate() {
        this.HandleRequestFailed(request);
      });
    }

    public void GetRoot() {
      // States created by FindSingletonChild live under the container and skip this step. Only
      // instances placed elsewhere are checked for duplicates.
      if (SceneState.AddSingletonChild() != null && this.gameObject.transform.parent != null && this.gameObject.transform.parent.gameObject == SceneState.AddSingletonChild()) {
        return;
      }
      ScreenContext[] array = (from ScreenContext o in ControlNode.Root.OnChildRemoved(base.GetType())
      where o != this
      select o).ToArray<ScreenContext>();
      // When another instance of the same type exists and is active, this one destroys itself.
      // Otherwise the other instance is destroyed and this one takes its place.
      if (array.Length > 0) {
        SceneState state = array[0] as SceneState;
        Logger.A(state != null);
        if (state != null) {
          if (((ControlNode)state).IsActive()) {
            UnityEngine.Object.Destroy(this);
            return;
          }
          UnityEngine.Object.Destroy(state);
        }
      }
      // Every state except AppContext passes itself to the AppContext singleton.
      if (!(this is App2.AppContext)) {
        SceneState.TickGuarded<App2.AppContext>().a(this);
      }
      PluginState pluginState = SceneState.TickGuarded<PluginState>();
      // Each of these three singletons is added under the root only while the node returned by
      // AppContext.x() is inactive and the singleton itself is inactive, which avoids adding it
      // twice.
      if (!((ControlNode)App2.AppContext.x()).IsActive() && !pluginState.IsActive()) {
        ControlNode.GetRoot().AddChild(pluginState);
      }
      ScreenManager screenManager = SceneState.TickGuarded<ScreenManager>();
      if (!((ControlNode)App2.AppContext.x()).IsActive() && !screenManager.IsActive()) {
        ControlNode.GetRoot().AddChild(screenManager);
      }
      GestureState gestureState = SceneState.TickGuarded<GestureState>();
      if (!((ControlNode)App2.AppContext.x()).IsActive() && !gestureState.IsActive()) {
        ControlNode.GetRoot().AddChild(gestureState);
      }
    }

    /// <summary>
    /// Switches this state to the singleton of T through ChangeToState, so the editor edge check
    /// runs.
    /// </summary>
    public virtual void EnsureRoot<T>() where T : SceneState {
      this.ChangeToState(SceneState.TickGuarded<T>());
    }

    /// <summary>
    /// Goes straight to RequestStateChange and skips the editor edge check that ChangeToState
    /// performs.
    /// </summary>
    public virtual void OnChildRemoved<T>(StateChangeRequest<T> q) {
      SceneState state = SceneState.FindSingletonChild(typeof(T));
      Logger.B(LogCat.STATE, "change to " + state.GetType().FullName, null);
      this.RequestStateChange(state);
    }

    public void ChangeToState(SceneState q) {
      Logger.B(LogCat.STATE, "change to " + q.GetType().FullName, null);
      // In the editor, a state that declares any StateConstant fields must have an edge whose
      // target type equals q's type. A missing edge is only logged, and the change still happens.
      if (Application.isEditor) {
        System.Reflection.FieldInfo[] fields = base.GetType().GetFields();
        if (fields.Any((System.Reflection.FieldInfo o) => typeof(StateConstant).IsAssignableFrom(o.FieldType))) {
          List<StateEdge> edges = SceneState.OnChildRemoved(base.GetType());
          if (!edges.Any((StateEdge o) => o.TargetStateType == q.GetType())) {
            Logger.b("Edge " + base.GetType().Name + " -> " + q.GetType().Name + " missing", null);
          }
        }
      }
      this.RequestStateChange(q);
    }

    protected void RequestStateChange(SceneState q) {
      // The root cannot be replaced, and a state without a parent has nothing to be swapped
      // inside; both cases log and return.
      if (this == ControlNode.Root) {
        Logger.A("State.ChangeState: '" + this + "': changing root state not supported");
        return;
      }
      object obj = base.GetParent();
      if (obj == null) {
        Logger.A("State.ChangeState: '" + this + "': no superstate set");
        return;
      }
      this.ReplaceSelf(q);
    }

    protected static bool ValidateRequiredFields(SceneState q) {
      bool result = true;
      System.Reflection.FieldInfo[] fields = q.GetType().GetFields();
      foreach (System.Reflection.FieldInfo fieldInfo in from System.Reflection.FieldInfo o in fields
      where typeof(GuiLayout).IsAssignableFrom(o.FieldType)
      select o) {
        // Fields without a PlatformAttribute are always checked. Fields with one are skipped when
        // the loop hits the platform that Logger.I() returns.
        PlatformAttribute platformAttribute = (PlatformAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(PlatformAttribute));
        bool flag = true;
        if (platformAttribute != null) {
          flag = false;
          foreach (MagicPlatform magicPlatform in platformAttribute.yh) {
            if (magicPlatform == Logger.I()) {
              flag = false;
              break;
            }
            flag = true;
          }
        }
        if (flag) {
          Logger.A(fieldInfo.GetValue(q) != null, q.GetType().Name + ": " + fieldInfo.Name + " == null");
          result = false;
        }
      }
      return result;
    }

    /// <summary>
    /// Sets every public field whose type is GuiLayout or derived from it to null, and leaves other
    /// fields as they are.
    /// </summary>
    protected static void ResetFields(SceneState q) {
      foreach (System.Reflection.FieldInfo fieldInfo in from System.Reflection.FieldInfo o in q.GetType().GetFields()
      where typeof(GuiLayout).IsAssignableFrom(o.FieldType)
      select o) {
        fieldInfo.SetValue(q, null);
      }
    }

    /// <summary>
    /// Builds the declared transition list from the public StateConstant-typed fields of q, with
    /// the first generic argument as the target type. Non-static fields are logged and get a null
    /// label.
    /// </summary>
    public static List<StateEdge> OnChildRemoved(Type q) {
      List<StateEdge> list = new List<StateEdge>();
      foreach (System.Reflection.FieldInfo fieldInfo in from System.Reflection.FieldInfo o in q.GetFields()
      where typeof(StateConstant).IsAssignableFrom(o.FieldType)
      select o) {
        if (fieldInfo.FieldType.GetGenericArguments() == null || fieldInfo.FieldType.GetGenericArguments().Length == 0) {
          Logger.A(false);
        } else {
          string label = null;
          if (!fieldInfo.IsStatic) {
            Logger.b(q.Name + "." + fieldInfo.Name + " should be static!", null);
          } else {
            StateConstant stateConstant = fieldInfo.GetValue(null) as StateConstant;
            if (stateConstant != null) {
              label = stateConstant.yF;
            }
          }
          Type type = fieldInfo.FieldType.GetGenericArguments()[0];
          string text = type.Name;
          // Takes the text after the first "State" in the target type name: "StateMenu" gives
          // "Menu", so the field is expected to be named "EdgeMenu". A name without "State" is
          // used whole, after a warning.
          int num = text.IndexOf("State");
          if (num < 0) {
            Logger.b("state " + q.Name + " violates naming conventions (prefix 'State' missing)", null);
          } else {
            text = text.Substring(num + "State".Length);
          }
          if (!fieldInfo.Name.Equals("Edge" + text)) {
            Logger.b(q.Name + "." + fieldInfo.Name + " violates naming convention (expected '" + "Edge" + text + "')", null);
          }
          StateEdge edge = new StateEdge(type) {
            SourceStateType = q,
            Label = label
          };
          list.Add(edge);
        }
      }
      return list;
    }

    /// <summary>
    /// Returns null when the singleton for typeof(T) is not a T.
    /// </summary>
    public static T TickGuarded<T>() where T : SceneState {
      return SceneState.FindSingletonChild(typeof(T)) as T;
    }

    /// <summary>
    /// Get, GetState, aM, GetService and EngineCall all forward to TickGuarded.
    /// </summary>
    public static T Get<T>() where T : SceneState { return TickGuarded<T>(); }
    public static T GetState<T>() where T : SceneState { return TickGuarded<T>(); }
    public static T aM<T>() where T : SceneState { return TickGuarded<T>(); }
    public static T GetService<T>() where T : SceneState { return TickGuarded<T>(); }
    public static T EngineCall<T>() where T : SceneState { return TickGuarded<T>(); }

    /// <summary>
    /// Opens the singleton state of type T on top of this one.
    /// </summary>
    public T ak<T>() where T : SceneState { return PreUpdate<T>(); }
    public T PushState<T>() where T : SceneState { return PreUpdate<T>(); }
    public T ActivateSubState<T>() where T : SceneState { return PreUpdate<T>(); }

    /// <summary>
    /// Changes this state to the singleton state of type T.
    /// </summary>
    public void al<T>() where T : SceneState { EnsureRoot<T>(); }
    public void ChangeToState<T>() where T : SceneState { EnsureRoot<T>(); }

    /// <summary>
    /// Looks up an existing singleton first; a new GameObject and component are created only when
    /// none is found.
    /// </summary>
    public static SceneState FindSingletonChild(Type q) {
      SceneState state = ControlNode.FindSingletonChild(q) as SceneState;
      if (state != null) {
        return state;
      }
      if (SceneState.AddSingletonChild() == null) {
        // When AssetLoader.a() is false, no container is created and the method returns null.
        if (!AssetLoader.a()) {
          Logger.a("State system must not be used by editor classes!", null);
          return null;
        }
        SceneState.SetStatesContainer(new GameObject("_States"));
        UnityEngine.Object.DontDestroyOnLoad(SceneState.AddSingletonChild());
      }
      // The type returned by Logger.a for q is the one that gets instantiated, and it also names
      // the new GameObject.
      Type stateType = Logger.a(q);
      GameObject gameObject = new GameObject(stateType.Name);
      gameObject.transform.parent = SceneState.AddSingletonChild().transform;
      SceneState state2;
      try {
        state2 = (gameObject.AddComponent(stateType) as SceneState);
      } catch (Exception q2) {
        Logger.A("could not instantiate state " + stateType.Name + " exception " + q2);
        // Rethrown after logging, so callers see the original exception.
        throw;
      }
      if (state2 == null) {
        Logger.A("could not instantiate state " + stateType.Name);
      }
      return state2;
    }

    protected void OnChildRemoved(Action<SceneState> q) {
      if (this.Children != null && this.Children.Count > 0) {
        int num = ControlNode.GetActivationLevel();
        // Walks the children through their sibling chain. The action runs only on SceneState
        // children that have a parent and whose depth is at most ControlNode.GetActivationLevel().
        for (ControlNode node = this.Children[0]; node != null; node = node.GetNextSibling()) {
          SceneState state = node as SceneState;
          if (state != null && node.GetParent() != null && node.GetDepth() <= num) {
            q(state);
          }
        }
      }
    }

    public void RunUpdate() {
      if (this.GetPreviousSibling()) {
        return;
      }
      // The flag is set before OnLateEnable, so a nested call from the hook returns at the guard
      // above.
      this.SetLateEnabled(true);
      this.OnLateEnable();
      if (SceneState.StateObserver != null) {
        SceneState.StateObserver.c(this);
      }
      if (this.GetNextSibling() != null) {
        this.GetNextSibling().a();
      }
    }

    public void RunLateUpdate() {
      // Resets this state's substate before descending, so parents are reset before their
      // qualifying children.
      this.ResetSubstate();
      this.OnChildRemoved(delegate(SceneState o) {
        o.RunLateUpdate();
      });
    }

    /// <summary>
    /// True while any request list exists, including one that holds only finished or failed entries
    /// until CheckRequestsCompleted clears it.
    /// </summary>
    public bool RunFixedUpdate() {
      return this.resourceRequests != null;
    }

    public void DumpTree(string q) {
      ResourceRequest request = new ResourceRequest {
        Name = q,
        Kind = ResourceKind.Bundle
      };
      // A bundle already in the list under the same name is not queued twice, whatever its status.
      if (!this.TryAddRequest(request)) {
        Logger.A("LoadBundle(" + q + "): bundle already prefetched");
        return;
      }
      SceneState.TickGuarded<ResourceLoader>().A(this, q, delegate() {
        this.HandleRequestFinished(request);
      }, delegate() {
        this.HandleRequestFailed(request);
      });
    }

    public void LoadScene2(string q, bool r = true) {
      // Kind is left at the enum default, which is Scene, the first ResourceKind value.
      ResourceRequest request = new ResourceRequest {
        Name = q
      };
      if (!this.TryAddRequest(request)) {
        Logger.A("LoadScene(" + q + "): scene loaded twice");
        return;
      }
      // r is passed through unchanged as the loader's last argument.
      SceneState.TickGuarded<ResourceLoader>().A(this, q, delegate() {
        this.HandleRequestFinished(request);
      }, delegate() {
        this.HandleRequestFailed(request);
      }, r);
    }

    public virtual void ResetSubstate() {
      if (this.GetNextSibling() == null) {
        return;
      }
      this.GetNextSibling().B();
    }

    protected bool RunPostUpdate() {
      return KeyBindings.zW.Any(o => KeyBindings.a(o));
    }

    public virtual void OnChildRemoved(ref bool q) {
    }

    public virtual void HandleTypedEvent(ref bool q) {
    }

    public virtual void HandleSecondaryEvent(ref bool q) {
    }

    protected virtual void OnLateEnable() {
    }

    /// <summary>
    /// By default each failure hook calls OnFixedUpdate, which hands any still-PENDING requests to
    /// the loader.
    /// </summary>
    protected virtual void OnBundleLoadFailed(string q) {
      this.OnFixedUpdate();
    }

    protected virtual void OnSceneLoadFailed(string q) {
      this.OnFixedUpdate();
    }

    protected virtual void OnAllLoaded() {
    }

    protected virtual void OnPostActionCompleted(string q) {
    }

    protected virtual void OnBundleLoaded(string q) {
    }

    protected virtual void OnSceneLoaded(string q) {
    }

    /// <summary>
    /// Default error handling removes this state, logs the errors and raises them as a root event.
    /// </summary>
    protected virtual void OnChildRemoved(LoadErrors q) {
      this.RemoveSelf();
      Logger.a(q.ToString(), null);
      RaiseRootEvent(q, true);
    }

    protected virtual void OnPostActionFailed(string q) {
      this.OnFixedUpdate();
    }

    /// <summary>
    /// Read by DisableRecursive: when set, that walk skips this state's children and stops the
    /// sibling loops above it.
    /// </summary>
    public void SetPropagatesDisable(bool q) {
      this.propagatesDisable = q;
    }

    /// <summary>
    /// Read by EnableRecursive in the same way that DisableRecursive reads propagatesDisable.
    /// </summary>
    public void SetPropagatesEnable(bool q) {
      this.propagatesEnable = q;
    }

    /// <summary>
    /// Sets onActivePath on every SceneState in the subtree. Other nodes are walked through but not
    /// marked.
    /// </summary>
    public static void MarkDescendantsActive(ControlNode q) {
      if (q is SceneState) {
        ((SceneState)q).SetOnActivePath(true);
      }
      foreach (ControlNode child in q.Children) {
        SceneState.MarkDescendantsActive(child);
      }
    }

    /// <summary>
    /// After a non-null substate is installed, the GuiLayout fields are cleared and passed to the
    /// substate's A call, and then ValidateRequiredFields runs.
    /// </summary>
    public void ChangeActiveSubstate(GuiLayout q) {
      this.SetActiveSubstate(q);
      if (this.GetNextSibling() != null) {
        SceneState.ResetFields(this);
        this.GetNextSibling().A(this);
        SceneState.ValidateRequiredFields(this);
      }
    }

    /// <summary>
    /// The handler is stored on the parent state because OnChildSwapped runs on the parent when
    /// this state is swapped out.
    /// </summary>
    public void RegisterTargetHandler(Action<SceneState> q, Predicate<SceneState> r) {
      SceneState superState = base.GetParent() as SceneState;
      if (superState == null) {
        Logger.A("SetTargetStateHandler: superState == null");
        return;
      }
      Logger.A(superState.targetHandler == null, "SetTargetStateHandler: handler already set!");
      // Outside a swap, when the predicate already holds for this state, the handler runs at once
      // and nothing is stored.
      if (!this.IsChangingSubstate && r(this)) {
        q(this);
        return;
      }
      superState.targetHandler = q;
      superState.targetPredicate = r;
    }

    public void StopLoadingBundle2(string q) {
      ResourceRequest request = this.FindRequest(new ResourceRequest {
        Name = q,
        Kind = ResourceKind.Bundle
      });
      if (request == null) {
        Logger.A("StopLoadingBundle(" + q + "): Bundle " + q + " not found in queue");
        return;
      }
      // A bundle that is not pending is only relabelled STOPPED, and the loader is not called.
      if (request.Status != ResourceRequest.State.PENDING) {
        request.Status = ResourceRequest.State.STOPPED;
        return;
      }
      request.Status = ResourceRequest.State.STOPPED;
      SceneState.TickGuarded<ResourceLoader>().A(this, q);
    }

    public void StopLoadingScene2(string q) {
      ResourceRequest request = this.FindRequest(new ResourceRequest {
        Name = q,
        Kind = ResourceKind.Scene
      });
      if (request == null) {
        Logger.A("StopLoadingScene(" + q + "): Scene " + q + " not found in queue");
        return;
      }
      if (request.Status != ResourceRequest.State.PENDING) {
        // Unlike bundles, a scene or post action that has already completed keeps its status
        // here. A cancelled pending request is marked STOPPED.
        return;
      }
      request.Status = ResourceRequest.State.STOPPED;
      SceneState.TickGuarded<ResourceLoader>().a(this, q);
    }

    public void StopPostLoadingAction2(string q) {
      ResourceRequest request = this.FindRequest(new ResourceRequest {
        Name = q,
        Kind = ResourceKind.PostAction
      });
      if (request == null) {
        Logger.A("StopPostLoadingAction(" + q + "): Action " + q + " not found in queue");
        return;
      }
      if (request.Status != ResourceRequest.State.PENDING) {
        return;
      }
      // Only a still-pending action is stopped, and its callback is handed back to the loader.
      request.Status = ResourceRequest.State.STOPPED;
      SceneState.TickGuarded<ResourceLoader>().A(request.PostActionCallback);
    }

    /// <summary>
    /// LogStateMessage, LogStateWarning and ReportStateEvent do nothing when no observer is set.
    /// </summary>
    public static void LogStateMessage(string q, Dictionary<string, string> r = null) {
      if (SceneState.StateObserver == null) {
        return;
      }
      SceneState.StateObserver.A(q, r);
    }

    public static void LogStateWarning(string q, Dictionary<string, string> r = null) {
      if (SceneState.StateObserver == null) {
        return;
      }
      SceneState.StateObserver.a(q, r);
    }

    public static void ReportStateEvent(string q) {
      if (SceneState.StateObserver == null) {
        return;
      }
      SceneState.StateObserver.g(q);
    }

    public static void DisableRecursive(ControlNode q) {
      SceneState state = q as SceneState;
      // With root children [X, Y] and X having propagatesDisable set, visiting X sets the shared
      // flag. X's children are skipped, and the root loop then stops before Y.
      SceneState.SetDisableHalted(state != null && state.propagatesDisable);
      if (q.Children != null) {
        for (int i = 0; !SceneState.GetDepth() && i < q.Children.Count; i++) {
          SceneState.DisableRecursive(q.Children[i]);
        }
      }
    }

    public static void EnableRecursive(ControlNode q) {
      SceneState state = q as SceneState;
      SceneState.SetEnableHalted(state != null && state.propagatesEnable);
      if (q.Children != null) {
        for (int i = 0; !SceneState.GetActivationLevel() && i < q.Children.Count; i++) {
          SceneState.EnableRecursive(q.Children[i]);
        }
      }
    }

    public static bool UpdateActivePath(ControlNode q) {
      bool flag = false;
      // Children are visited from last to first. After one of them reports an active path, every
      // earlier sibling is marked active as a whole subtree without recursion. With children [A,
      // B, C], C a plain leaf and B a KeepActive leaf, C returns false, B returns true, and A and
      // its descendants are marked active.
      for (int i = q.Children.Count - 1; i >= 0; i--) {
        SceneState state = q.Children[i] as SceneState;
        if (state != null) {
          if (!flag) {
            flag = SceneState.UpdateActivePath(state);
          } else {
            SceneState.MarkDescendantsActive(state);
          }
        }
      }
      SceneState state2 = q as SceneState;
      if (state2 != null) {
        // A leaf's own flag ends false even when it is KeepActive, because KeepActive only affects
        // the return value.
        state2.SetOnActivePath(flag);
      }
      if (!flag) {
        return state2 != null && state2.KeepActive;
      }
      return flag;
    }

    private void CheckRequestsCompleted() {
      // [FINISHED, STOPPED] ends in OnAllLoaded. [FINISHED, PENDING] waits for more callbacks.
      // [FINISHED, FAILED], with nothing pending, goes to ReportLoadErrors.
      if (this.resourceRequests == null || this.resourceRequests.All(o => o.Status == ResourceRequest.State.FINISHED || o.Status == ResourceRequest.State.STOPPED)) {
        this.resourceRequests = null;
        Logger.B(LogCat.STREAMING, "State '" + this + "', loading of all resources finished", null);
        this.OnAllLoaded();
        return;
      }
      if (this.resourceRequests.Exists(o => o.Status == ResourceRequest.State.PENDING)) {
        return;
      }
      this.ReportLoadErrors();
    }

    private ResourceRequest FindRequest(ResourceRequest q) {
      if (this.resourceRequests == null) {
        return null;
      }
      return this.resourceRequests.Find(o => o.Equals(q));
    }

    private void ReportLoadErrors() {
      // Finished bundles and scenes are reported in the Skipped arrays, and failed ones in the
      // Failed arrays. Post actions appear in none of the four arrays.
      string[] finishedBundles = (from o in this.resourceRequests
      where o.Kind == ResourceKind.Bundle && o.Status == ResourceRequest.State.FINISHED
      select o.Name).ToArray<string>();
      string[] finishedScenes = (from o in this.resourceRequests
      where o.Kind == ResourceKind.Scene && o.Status == ResourceRequest.State.FINISHED
      select o.Name).ToArray<string>();
      string[] failedBundles = (from o in this.resourceRequests
      where o.Kind == ResourceKind.Bundle && o.Status == ResourceRequest.State.FAILED
      select o.Name).ToArray<string>();
      string[] failedScenes = (from o in this.resourceRequests
      where o.Kind == ResourceKind.Scene && o.Status == ResourceRequest.State.FAILED
      select o.Name).ToArray<string>();
      // The list is cleared before the error hook runs, so any load queued from the hook starts a
      // fresh list.
      this.resourceRequests = null;
      this.OnChildRemoved(new LoadErrors {
        SkippedBundles = finishedBundles,
        SkippedScenes = finishedScenes,
        FailedBundles = failedBundles,
        FailedScenes = failedScenes
      });
    }

    private bool TryAddRequest(ResourceRequest q) {
      if (this.resourceRequests == null) {
        this.resourceRequests = new List<ResourceRequest>();
      }
      if (this.resourceRequests.Contains(q)) {
        return false;
      }
      this.resourceRequests.Add(q);
      return true;
    }

    private void HandleRequestFailed(ResourceRequest q) {
      // Callbacks that arrive while the component is disabled are dropped, and the request's
      // status stays as it was.
      if (!base.enabled) {
        return;
      }
      Logger.B(LogCat.STREAMING, string.Concat(new object[]
      {
        "State '",
        this,
        "', loading of resource '",
        q.Name,
        "', type '",
        q.Kind,
        "' failed"
      }), null);
      q.Status = ResourceRequest.State.FAILED;
      switch (q.Kind) {
      case ResourceKind.Scene:
        this.OnSceneLoadFailed(q.Name);
        break;
      case ResourceKind.Bundle:
        this.OnBundleLoadFailed(q.Name);
        break;
      case ResourceKind.PostAction:
        this.OnPostActionFailed(q.Name);
        break;
      default:
        Logger.A("invalid enum value " + q.Kind);
        break;
      }
      // The failure hook may have cleared the list, for example through Deactivate; in that case
      // there is nothing left to check.
      if (this.resourceRequests == null) {
        return;
      }
      this.CheckRequestsCompleted();
    }

    private void HandleRequestFinished(ResourceRequest q) {
      if (!base.enabled) {
        return;
      }
      Logger.B(LogCat.STREAMING, string.Concat(new object[]
      {
        "State '",
        this,
        "', loading of resource '",
        q.Name,
        "', type '",
        q.Kind,
        "' finished"
      }), null);
      q.Status = ResourceRequest.State.FINISHED;
      switch (q.Kind) {
      case ResourceKind.Scene:
        this.OnSceneLoaded(q.Name);
        break;
      case ResourceKind.Bundle:
        this.OnBundleLoaded(q.Name);
        break;
      case ResourceKind.PostAction:
        this.OnPostActionCompleted(q.Name);
        break;
      default:
        Logger.A(false);
        break;
      }
      this.CheckRequestsCompleted();
    }

    /// <summary>
    /// One queued load or action. Equality uses only Name and Kind, so Contains and Find match a
    /// request whatever its current status.
    /// </summary>
    private class ResourceRequest {
      public State Status;
      public string Name;
      public Callbacks.Callback PostActionCallback;
      public ResourceKind Kind;

      public override bool Equals(object q) {
        // Only an object whose exact runtime type is ResourceRequest can compare equal.
        return !object.ReferenceEquals(null, q) && (object.ReferenceEquals(this, q) || (!(q.GetType() != typeof(ResourceRequest)) && this.IsSameRequest((ResourceRequest)q)));
      }

      public override int GetHashCode() {
        // Combines the name hash, kind and status with the multiplier 397, and uses 0 for a null
        // name.
        int num = (this.Name != null) ? this.Name.GetHashCode() : 0;
        num = (num * 397 ^ this.Kind.GetHashCode());
        return num * 397 ^ this.Status.GetHashCode();
      }

      private bool IsSameRequest(ResourceRequest q) {
        return !object.ReferenceEquals(null, q) && (object.ReferenceEquals(this, q) || (object.Equals(q.Name, this.Name) && object.Equals(q.Kind, this.Kind)));
      }

      public enum State {
        PENDING,
        FINISHED,
        FAILED,
        STOPPED
      }
    }

    /// <summary>
    /// One declared transition from SourceStateType to TargetStateType, built by the static
    /// OnChildRemoved(Type) from StateConstant fields.
    /// </summary>
    public class StateEdge {
      public Type SourceStateType;

      public Type TargetStateType;

      public string Label;

      public StateEdge(Type q) {
        this.TargetStateType = q;
      }

      public StateEdge(Type q, string r) {
        this.TargetStateType = q;
        this.Label = r;
      }
    }

    /// <summary>
    /// Scene comes first, so a request created without an explicit Kind is treated as a scene.
    /// </summary>
    private enum ResourceKind {
      Scene,
      Bundle,
      PostAction
    }
  }
}
