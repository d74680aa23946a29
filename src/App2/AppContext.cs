using System.Collections.Generic;
using Core;
using Startup;
using UnityEngine;

namespace App2
{
    /**
     * The application state ("MagicApplication"): the game's own subclass is found and made by the state system.
     * <para>It is added under the root once loading has a skin, and it owns the states of the running game.</para>
     */
    public abstract class AppContext : SceneState
    {
        /**
         * Skin that the start screens draw with.
         */
        public GUISkin Skin;

        /**
         * Set by -runcheck: the scripted menu walk runs after the start.
         */
        public static bool RunCheckEnabled;

        private readonly List<SceneState> registeredStates = new List<SceneState>();

        /**
         * Server that hands out developer profiles; null where there is none.
         */
        public virtual string ProfileExchangeServer
        {
            get { return null; }
        }

        public static AppContext GetInstance()
        {
            return SceneState.TickGuarded<AppContext>();
        }

        public static AppContext x()
        {
            return GetInstance();
        }

        /**
         * The states the scene holds become the application's children, then the game is initialized.
         */
        public override void OnActivate()
        {
            base.OnActivate();
            foreach (SceneState state in registeredStates.ToArray())
            {
                if (state && !state.IsActive())
                {
                    this.AddChild( state );
                }
            }
            this.Initialize();
        }

        /**
         * Loads what the game needs before its first screen.
         */
        public virtual void Initialize()
        {
        }

        /**
         * Called when the application comes back from a pause.
         */
        public virtual void OnResume()
        {
        }

        public void OnApplicationPause( bool paused )
        {
            if (!paused && IsActive())
            {
                this.OnResume();
            }
        }

        /**
         * Makes the state of type T and adds it under the application.
         */
        public T GetApp<T>() where T : SceneState
        {
            T state = SceneState.TickGuarded<T>();
            if (!state.IsActive())
            {
                this.AddChild( state );
            }
            return state;
        }

        public void RunCheck()
        {
            RunCheckEnabled = true;
        }

        /**
         * Registers a state the scene holds: it runs under the application while the application runs.
         */
        public void a( SceneState state )
        {
            if (!registeredStates.Contains( state ))
            {
                registeredStates.Add( state );
            }
            if (IsActive() && !state.IsActive())
            {
                this.AddChild( state );
            }
        }

        /**
         * Gives up loading and starts the application again.
         */
        public static void AbortLoading()
        {
            Y();
        }

        /**
         * Restarts the application from its first scene.
         */
        public static void Y()
        {
            new GameObject( "_SceneLoader" ).AddComponent<SceneLoader>();
        }

        /**
         * A fault in the configuration that the game can't run with.
         */
        public static void H( string message )
        {
            Core.Logger.LogError( message, null );
        }
    }

    /**
     * Runs the application's start once the config is there.
     */
    public class AppInitState : SceneState
    {
        /**
         * Initializes the application again and continues with next, if given.
         */
        public void A( SceneState next )
        {
            AppContext.GetInstance().Initialize();
            if (next != null)
            {
                this.ChangeToState( next );
            }
        }
    }

    /**
     * What every start needs before the first state runs.
     */
    public static class AppBootstrap
    {
        public static void Run()
        {
            System.IO.Directory.CreateDirectory( Core.Logger.c() );
        }
    }

    /**
     * Marks that the start went through the gesture check.
     */
    public static class IntegrityMarker
    {
        public static bool IsRegistered { get; private set; }

        public static void Register()
        {
            IsRegistered = true;
        }
    }
}
