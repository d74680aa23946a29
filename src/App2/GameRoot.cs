using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Startup;
using UnityEngine;

namespace App2
{
    /**
     * Basic main behaviour.
     * <para>Every Scene needs a RootNode with this Script.</para>
     */
    public class GameRoot : ControlNode
    {
        public static Action QueuedAction = null;

        /**
         * Controls the GUI
         */
        public bool guiEnabled = true;

        /**
         * Keep track of time in game
         */
        private static double realTime = 0;

        private static bool isPaused = false;

        private static double unfocusedTime = 0;

        /**
         * Factor that keeps track around the current gui stretching and gui density
         */
        private static float screenScale = 1;

        private static double pausedTime = 0;

        /**
         * scaled screen width after gui scaling
         */
        private static int scaledScreenWidth = 0;

        private static double focusLostTime = 0;

        private static double pauseStartTime = 0;

        private ScreenManager screenManager = null;

        private Camera disabledCamera = null;

        private bool inUpdateLoop = false;

        /**
         * time of the last fetched touch
         */
        private float lastTouchTime = 0;

        private LoadingPhase lastLoadingPhase = LoadingPhase.FINISHED;

        private bool abortLogged = false;

        /**
         * Set while the screen is kept awake and the sleep timeout still has to be restored.
         */
        private bool sleepTimeoutPending = false;

        /**
         * Controls whether the main camera renders
         */
        public bool renderEnabled = true;

        private int sleepTimeout = 0;

        static private List<ControlNode> deferredComponents = new List<ControlNode>();

        static private bool isFocused = true;


        private List<Action> afterUpdateActions = new List<Action>();

        /**
         * List of active nodes.
         */
        static private List<TrackedComponent> activeNodes = new List<TrackedComponent>();

        /**
         * List of nodes for hooks
         */
        static private List<TrackedComponent> hookNodes = new List<TrackedComponent>();

        /**
         * list of all objects that want to keep the screen awake
         */
        private List<SceneState> screenLocks = new List<SceneState>();

        /**
         * depth used when traversing the child nodes
         */
        static private int guiDepth = 0;

        static private Vector3 mousePosition = Vector3.zero;

        /**
         * Stores the touches of the current frame
         */
        static private Touch[] touches = null;

        /**
         * Check for Editor or Debug Setting
         */
        public static bool debugKeysEnabled = false;

        /// <summary>
        /// The sleep timeout is stored so the screen can be let sleep again later; a negative value
        /// is stored as 0 for the time comparison in Update.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            TimeService.Clock.Start();

            sleepTimeout = Screen.sleepTimeout;
            if (sleepTimeout < 0)
            {
                sleepTimeout = 0;
            }

            Component forwarder = gameObject.AddComponent( "MessageForwarder" );
            if (!forwarder)
            {
                Core.Logger.Log( "failed to instantiate MessageForwarder" );
            }
        }

        /**
         * Ensure that activeNodes can be altered at any time
         */
        public static void OnChildRemoved( TrackedComponent component )
        {
            // This adds to activeNodes even though the method is named OnChildRemoved.
            // RaiseStateExited is the call that removes from it.
            activeNodes.Add( component );
            GameRoot node = ControlNode.GetRoot();
            if (node != null)
            {
                ((ControlNode) node).OnChildRemoved( component );
            }
        }

        /**
         * Returns a list of all nodes of the given type
         */
        public List<TrackedComponent> OnChildRemoved( Type type )
        {
            // Matches the exact type or any subclass. Only nodes active in the hierarchy are
            // returned; null entries are skipped.
            return activeNodes.Where( node => node != null && (node.GetType().IsSubclassOf( type ) || node.GetType() == type) && node.gameObject.activeInHierarchy ).ToList();
        }

        /**
         * Removes node from activeNodes
         */
        public static void RaiseStateExited( TrackedComponent component )
        {
            activeNodes.Remove( component );
            if (ControlNode.Root != null)
            {
                ((ControlNode) ControlNode.Root).RaiseStateRemoved( component );
            }
        }

        /**
         * Removes node from the hook nodes
         */
        public static void RaiseStateChanged( TrackedComponent component )
        {
            hookNodes.Remove( component );
            if (ControlNode.Root != null)
            {
                ((ControlNode) ControlNode.Root).RaiseStateExited( component );
            }
        }

        /**
         * Adds node to the hook nodes
         */
        public static void RaiseStateRemoved( TrackedComponent component )
        {
            hookNodes.Add( component );
            GameRoot node = ControlNode.GetRoot();
            if (node != null)
            {
                ((ControlNode) node).RaiseStateChanged( component );
            }
        }

        /**
         * To ensure a call will be issued to any Node's AfterUpdate at the end of the current frame independent of
         * Node's position in the AfterUpdateBucket
         * If this is called not while in the update loop, an error is logged
         * @param action The function which will be called
         */
        public void AddAfterUpdateCallback( Action action )
        {
            // The action is queued even outside the update loop. In that case it runs only at the
            // end of the next loop.
            if (!inUpdateLoop)
            {
                Core.Logger.LogError( "CallAfterUpdateRecursion called but no recursion active!", null );
            }

            afterUpdateActions.Add( action );
        }

        /**
         * Enables or disables rendering of the main camera
         * @param value "true" enables rendering, anything else disables it
         */
        public void SetRenderEnabled( string value )
        {
            // Any string other than exactly "true" disables rendering.
            renderEnabled = value == "true";

            if (!renderEnabled)
            {
                // Camera.main is remembered so the same camera gets re-enabled, even if another
                // camera is main by then.
                if (!disabledCamera)
                {
                    disabledCamera = Camera.main;
                }

                if (disabledCamera)
                {
                    disabledCamera.enabled = false;
                }
            }
            else
            {
                if (disabledCamera)
                {
                    disabledCamera.enabled = true;
                }

                disabledCamera = null;
            }
        }

        /// <summary>
        /// The inUpdateLoop asserts bracket the run so AddAfterUpdateCallback can tell whether it
        /// is called inside a loop.
        /// </summary>
        public void FixedUpdate()
        {
            Core.Logger.Assert( !inUpdateLoop );
            inUpdateLoop = true;

            RunUpdate();

            // There is no try/catch here, unlike Update and LateUpdate. An exception would leave
            // inUpdateLoop set and the queued actions uncleared.
            foreach (Action action in afterUpdateActions)
            {
                action();
            }

            afterUpdateActions.Clear();

            Core.Logger.Assert( inUpdateLoop );
            inUpdateLoop = false;
        }

        public bool ContainsScreenLock( SceneState fNode )
        {
            return screenLocks.Contains( fNode );
        }

        /**
         * Update called when all Update loops are finished
         */
        public void LateUpdate()
        {
            Core.Logger.Assert( !inUpdateLoop );
            inUpdateLoop = true;

            try
            {
                RunLateUpdate();

                foreach (Action action in afterUpdateActions)
                {
                    action();
                }

                afterUpdateActions.Clear();
            }
            catch (Exception exc)
            {
                Core.Logger.LogError( "LateUpdate failed " + exc.Message + "\n" + exc.StackTrace, null );
            }

            Core.Logger.Assert( inUpdateLoop );
            inUpdateLoop = false;

            // Deferred components run after inUpdateLoop is reset. Each is removed before it is
            // ticked, so a tick may queue new components and they run in this same pass.
            while (deferredComponents.Count > 0)
            {
                ControlNode ec = deferredComponents[0];
                deferredComponents.RemoveAt( 0 );
                if (ec.IsActive())
                {
                    ec.TickGuarded();
                }
            }

            SceneState.UpdateActivePath( this );
            SceneState.DisableRecursive( this );
            SceneState.EnableRecursive( this );
            // Traversal depth for the next frame's Update and OnGUI comes from the activation
            // level.
            SetGuiDepth( ControlNode.GetActivationLevel() );
        }

        public static void QueueDeferredComponent( ControlNode component )
        {
            deferredComponents.Add( component );
        }

        private void UpdateNode( ControlNode node )
        {
            SceneState fNode = node as SceneState;
            if (fNode != null)
            {
                fNode.RunUpdate();
            }

            node.ForEachChildUpToDepth( UpdateNode, GuiDepth() );
        }

        /**
         * Replaces the given class's OnGUI
         * <para>call GUI.matrix to do custom screen transformation</para>
         * @param node node to draw
         */
        private void DrawNodeGui( ControlNode node )
        {
            // Scale and width are refreshed for every node drawn, so static readers see the values
            // of the current GUI pass.
            screenScale = ScreenManager.ResolutionScale();
            scaledScreenWidth = ScreenManager.RenderWidth();

            SceneState fNode = node as SceneState;
            if (fNode != null && !(((ControlNode)fNode).GetParent() is SceneState))
            {
                // Only the horizontal axis is scaled. Nested SceneStates are skipped because their
                // top-level ancestor draws them.
                Vector2 screenScaleFactor = new Vector2( screenScale, 1.0f );
                Matrix4x4 m = Matrix4x4.identity;
                m.SetTRS( new Vector3( 0.0f, 0.0f, 0.0f ), Quaternion.identity, new Vector3( screenScaleFactor.x, screenScaleFactor.y, 1.0f ) );
                GUI.matrix = m;

                fNode.RunLateUpdate();
            }
        }

        /// <summary>
        /// @brief Returns the time from game start to current point in game time.
        /// </summary>
        /// <returns>Time from Game start until this point in game time excluding pause times (seconds)</returns>
        public static float GameTime()
        {
            // While paused, game time stays at the pause start. Example: realTime 100, pausedTime
            // 20, pause started at 90 gives 70.
            if (isPaused)
            {
                return (float) (pauseStartTime - pausedTime);
            }

            return (float) (realTime - pausedTime);
        }

        /// <summary>
        /// @brief Total time in secs used for s/m/h/d statistics. Counts all levels played during runtime.
        /// </summary>
        /// <returns>The time the player is playing the game (sec).</returns>
        public static float ActiveTime()
        {
            if (isPaused)
            {
                return (float) (pauseStartTime - pausedTime - unfocusedTime);
            }

            // Unfocused time is also frozen at the moment focus was lost, until OnApplicationFocus
            // adds it to unfocusedTime.
            if (!isFocused)
            {
                return (float) (focusLostTime - pausedTime - unfocusedTime);
            }

            return (float) (realTime - pausedTime - unfocusedTime);
        }

        public void OnChildRemoved<T>( List<T> list ) where T : TrackedComponent
        {
            CollectInto( activeNodes, list );
        }

        public void SyncChildList<T>( List<T> list ) where T : TrackedComponent
        {
            CollectInto( hookNodes, list );
        }

        /// <summary>
        /// @brief Gets the depth used when traversing the child nodes.
        /// </summary>
        /// <returns>current traversal depth</returns>
        public static int GuiDepth()
        {
            return GameRoot.guiDepth;
        }

        /// <summary>
        /// @brief Sets the depth used when traversing the child nodes.
        /// </summary>
        /// <param name="size"></param>
        private static void SetGuiDepth( int size )
        {
            GameRoot.guiDepth = size;
        }

        private void PollKeyInput()
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || !IsActive())
            {
                return;
            }

            foreach (KeyCode keyCode in KeyInput.WatchedKeys)
            {
                if (Input.GetKeyUp( keyCode ))
                {
                    ControlNode.RaiseRootEvent( new KeyBinding( keyCode ), true );
                }
            }

            if (!GameRoot.debugKeysEnabled)
            {
                return;
            }

            foreach (KeyCode keyCode in KeyInput.DebugKeys)
            {
                if (Input.GetKeyUp( keyCode ))
                {
                    ControlNode.RaiseRootEvent( new KeyCodeBinding( keyCode ), true );
                }
            }
        }

        /// <summary>
        /// @brief Returns the mouse position of the current frame.
        /// </summary>
        /// <returns></returns>
        public static Vector3 MousePosition()
        {
            return GameRoot.mousePosition;
        }

        /// <summary>
        /// @brief Stores the mouse position of the current frame.
        /// </summary>
        /// <param name="direct">mouse position</param>
        private static void SetMousePosition( Vector3 direct )
        {
            GameRoot.mousePosition = direct;
        }

        /// <summary>
        /// @brief Return real gui scaling factor
        /// </summary>
        /// <returns>The ratio of renderscale to screenresolution.</returns>
        public static float AspectRatio()
        {
            return GameRoot.screenScale;
        }

        public static float RealTime()
        {
            return (float) GameRoot.realTime;
        }

        /// <summary>
        /// @brief Returns the scaled width of the current resolution of the gui
        /// </summary>
        /// <returns>current scaled screen width</returns>
        public static int TargetWidth()
        {
            return scaledScreenWidth > 0 ? GameRoot.scaledScreenWidth : ScreenManager.ScreenWidth();
        }

        /// <summary>
        /// @brief Returns the current detected touches of the current frame.
        /// </summary>
        /// <returns>All current detected touches</returns>
        public static Touch[] Touches()
        {
            return GameRoot.touches;
        }

        /// <summary>
        /// @brief Sets the current detected touches of the current frame
        /// </summary>
        /// <param name="touches">The detected touches.</param>
        private static void SetTouches( Touch[] touches )
        {
            GameRoot.touches = touches;
        }

        private ScreenManager GetScreenManager()
        {
            return this.screenManager ?? (this.screenManager = SceneState.TickGuarded<ScreenManager>());
        }

        public void OnGUI()
        {
            if (!renderEnabled)
            {
                return;
            }

            if (!guiEnabled)
            {
                return;
            }

            GameRoot node = ControlNode.GetRoot();
            if (node != null)
            {
                ForEachChildUpToDepth( DrawNodeGui, GuiDepth() );
            }
        }

        /// <summary>
        /// @brief Registers or unregisters a scene state that keeps the screen awake.
        /// </summary>
        /// <param name="respect">
        /// @c true: The screen never sleeps while the component is registered.
        /// <para>@c false: The component is unregistered; the sleep timeout is restored once no component is left.</para></param>
        public void SetScreenLock( SceneState component, bool respect )
        {
            // Removal from an empty list is a no-op. When the last lock goes, the sleep countdown
            // in Update restarts from now.
            if (!respect)
            {
                if (screenLocks.Count == 0)
                {
                    return; // nothing more to do
                }

                screenLocks.Remove( component );
                if (screenLocks.Count == 0)
                {
                    lastTouchTime = Core.Logger.GetTime();
                }
            }
            else
            {
                if (screenLocks.Contains( component ))
                {
                    return;
                }

                // The first lock sets the screen to never sleep. Duplicate registrations were
                // rejected above, so each component counts once.
                if (screenLocks.Count == 0)
                {
                    sleepTimeoutPending = true;
                    Screen.sleepTimeout = -1;
                }

                screenLocks.Add( component );
            }
        }

        public void OnApplicationFocus( bool isFocused )
        {
            // Repeated notifications with the same state are ignored, so a focus-loss start is
            // never overwritten twice.
            if (isFocused == GameRoot.isFocused)
            {
                return;
            }

            GameRoot.isFocused = isFocused;

            if (!GameRoot.isFocused)
            {
                focusLostTime = TimeService.Clock.GetTime();
            }
            else
            {
                unfocusedTime += TimeService.Clock.GetTime() - focusLostTime;
            }
        }

        /**
         * Tracks the time the game is paused
         * @param isPaused Game is paused
         */
        public void OnApplicationPause( bool isPaused )
        {
            // PauseHandler is told on every call, even repeated ones; only the time bookkeeping is
            // deduplicated.
            PauseHandler.GetInstance().SetPaused( isPaused );

            if (isPaused == GameRoot.isPaused)
            {
                return;
            }

            GameRoot.isPaused = isPaused;

            if (GameRoot.isPaused)
            {
                pauseStartTime = TimeService.Clock.GetTime();
            }
            else
            {
                pausedTime += TimeService.Clock.GetTime() - pauseStartTime;
            }
        }

        /**
         * Called when level is being removed
         * <para>This will cleanup the root node and reset the engine</para>
         */
        public override void OnApplicationQuit()
        {
            base.OnApplicationQuit();

            // try to remove as much stuff as possible
            RemoveAllChildren();

            UnityEngine.Object.DestroyImmediate( SceneState.AddSingletonChild() );
            UnityEngine.Object.DestroyImmediate( ControlNode.Root.GetParent() );
        }

        public void Update()
        {
            realTime = TimeService.Clock.GetTime();

            SetTouches( Input.touches );

            SetMousePosition( Input.mousePosition );

            // With no root node the loop only logs once and asks to quit; everything below is
            // skipped every frame.
            if (ControlNode.Root == null)
            {
                if (!abortLogged)
                {
                    abortLogged = true;

                    Core.Logger.Log( "----------- ABORTING: root node is null -----------" );
                    TimeService.Quit();
                }

                return;
            }

            // The action is cleared after it runs. An action that queues another one has its new
            // action overwritten with null.
            if (QueuedAction != null)
            {
                QueuedAction();
                QueuedAction = null;
            }

            Core.Logger.Assert( !inUpdateLoop );
            inUpdateLoop = true;

            try
            {
                RunPostUpdate();

                LoadingPhase ph = ControlNode.GetRoot().GetLoadingPhase();
                // UpdateNode runs only on the frame loading reaches FINISHED, not on every frame
                // while it stays finished.
                if (ph != lastLoadingPhase && ph == LoadingPhase.FINISHED)
                {
                    this.UpdateNode( this );
                }

                lastLoadingPhase = ph;

                foreach (Action action in afterUpdateActions)
                {
                    action();
                }

                afterUpdateActions.Clear();
            }
            catch (Exception exc)
            {
                Core.Logger.LogError( "Update failed " + exc.Message + "\n" + exc.StackTrace, null );
            }

            Core.Logger.Assert( inUpdateLoop );
            inUpdateLoop = false;

            if (KeyInput.IsKeyDown( KeyCode.Escape ))
            {
                ControlNode.RaiseRootEvent( new EscapeKeyBinding(), true );
            }

            this.PollKeyInput();

            if (Touches().Length > 0)
            {
                lastTouchTime = Core.Logger.GetTime();
            }

            bool focus = screenLocks.Count == 0;

            // The system sleep timeout is restored only after no locks remain and there has been
            // no touch for sleepTimeout seconds. The pending flag makes this happen once.
            if (focus && Core.Logger.GetTime() - lastTouchTime > sleepTimeout && sleepTimeoutPending)
            {
                Screen.sleepTimeout = -2;
                sleepTimeoutPending = false;
            }

            if (!renderEnabled)
            {
                // While rendering is off, the main thread is throttled by 100 ms per frame.
                System.Threading.Thread.Sleep( 100 );
            }
        }

        /// <summary>
        /// Removes null entries from source in place, keeping order, then refills target with the
        /// entries of type T.
        /// </summary>
        private void CollectInto<T>( List<TrackedComponent> source, List<T> target ) where T : TrackedComponent
        {
            int count = 0;
            for (int i = 0; i < source.Count; i++)
            {
                TrackedComponent node = source[i];
                // Each entry is written to slot count before the null check. A later non-null
                // entry overwrites a null one, and the tail is cut off below.
                source[count] = node;
                if (node != null)
                {
                    count++;
                }
            }

            int removed = source.Count - count;
            if (removed > 0)
            {
                source.RemoveRange( count, removed );
            }

            target.Clear();
            target.AddRange( source.OfType<T>() );
        }
    }
}
