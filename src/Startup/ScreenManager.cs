using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

namespace Startup

{
    /// <summary>
    /// ScreenManager.
    ///<para>
    /// This class keeps track on the screen resolution and there are two ways to change
    /// the resolution:
    /// 
    /// Fullgraphics means: As many pixel as you can get for the changed aspect ratio
    /// 
    /// Scale means: Always 16:9 aspect ration (hopefully). :)
    /// The height is absolute (see Normal ScaleMode)
    /// In addition a screenScaling factor is used, so that the height
    /// can be taken into account without losing the aspect ratio.
    /// </para>
    /// </summary>
    public class ScreenManager : SceneState
    {
        private static ScreenManager instance = null;

        /// <summary>
        /// @brief Current view height.
        /// </summary>
        private int viewHeight = 0;

        /**
         * current resolution (has to be config to real screen resolution
         *
         * Only horrtzonal is needed for camera configuration.
         * 
         * Important facts:
         * - resolution.width and .height should configured as if !Screen.fullscreen (in otherwise cases)
         *
         */
        private int viewWidth = 0;

        private int fullscreenHeight = 0;
        private int fullscreenWidth = 0;

        //! saved window edge, because Screen.fullscreen doesn't work correctly under some platforms. :/
        protected float nativeAspect = 0.0f;
        private float aspectRatio = 0f;

        /**
         * Current screen size. All GUI calculations are based on this size.
         * <para>Normally it matches the window size. If a LowResolution ScaleMode is choosed it does not.</para>
         */
        private int scaledWidth = 0;
        private int windowedHeight = 0;
        private int windowedWidth = 0;

        //! list of all objects that want to be updated on screen size change
        private List<CameraFullscreenAspect> fullscreenAspects = new List<CameraFullscreenAspect>();

        /// <summary>
        /// @brief High resolution to low resolution ratio
        /// 1 if these are equal (high resolution custom size not set), or in otherwise
        /// the current ration scale factor.
        /// <para>ScreenScalingFactor = 0.5, means that the highResolution are
        /// two times higher (width and height).</para>
        /// </summary>
        float screenScaling = 1.0f;

        /// <summary>
        /// /// @brief Get current view height.
        /// </summary>
        /// 
        /// <returns>
        /// The hight value stored in this instance.
        /// </returns>
        [System.Runtime.CompilerServices.SpecialName]
        public static int ResetSubstate()
        {
            // The editor always reports the live Screen height. Other platforms report 0 until an
            // instance exists.
            if (Application.isEditor)
            {
                return Screen.height;
            }

            if (instance == null)
            {
                return 0;
            }

            return instance.viewHeight;
        }

        /// <summary>
        /// /// @brief Returns the global current screen scaling factor in real pixel / scaled pixel.
        /// <para>Note: The hight scaling factor is used for horizontal, too.</para>
        /// </summary>
        /// 
        /// <returns>
        /// The screen scaling factor.
        /// </returns>
        [System.Runtime.CompilerServices.SpecialName]
        public static float ResolutionScale()
        {
            if (instance == null)
            {
                return 1.0f;
            }

            return instance.screenScaling;
        }

        /// <summary>
        /// /// @brief Get current view width for **any** screen resolution. Otherwise use Screen.width.
        /// </summary>
        /// 
        /// <returns>
        /// View width.
        /// </returns>
        [System.Runtime.CompilerServices.SpecialName]
        public static int ScreenWidth()
        {
            if (Application.isEditor)
            {
                return Screen.width;
            }

            if (instance == null)
            {
                return 0;
            }

            return instance.viewWidth;
        }

        /// <summary>
        /// @brief Not scaled view width, e.g. for left ShortMessage alignment. Otherwise use ScreenManager.resolution.width.
        /// <para>This is useful for e.g. text alignment.</para>
        /// </summary>
        /// <returns> View width in scaled pixels </returns>
        [System.Runtime.CompilerServices.SpecialName]
        public static int RenderWidth()
        {
            if (instance == null)
            {
                return 0;
            }

            // scaledWidth is 0 whenever scaling is 1 (see ApplyScaling), so the unscaled view
            // width is returned then.
            if (instance.scaledWidth <= 0)
            {
                return ScreenManager.ScreenWidth();
            }

            return instance.scaledWidth;
        }

        public override void Awake()
        {
            base.Awake();

            instance = this;

            int maxX = 0;
            int maxY = 0; // maximal available window size in editor

            // On desktop the last entry of Screen.resolutions is used as the native size and
            // native aspect. An empty list leaves them unset.
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer
                && Screen.resolutions.Count() > 0)
            {
                // LastOrDefault() oder bzw. .Count()-1 sind nicht auf allen platformen (PC, MAC,...) konsistent
                maxX = Screen.resolutions.Last().width;
                maxY = Screen.resolutions.Last().height;

                nativeAspect = (float) maxX / (float) maxY;
            }

            // don't change this
            OnScreenInit();

            // The stored resolution must be restored before the view size is read, so the values
            // read are the restored ones.
            ScreenStateStore.RestoreResolution();
            viewWidth = ScreenStateStore.CurrentWidth();
            viewHeight = ScreenStateStore.CurrentHeight();
            // Without a resolution list the current view gives the native aspect.
            if (nativeAspect <= 0f)
            {
                nativeAspect = (float) viewWidth / (float) viewHeight;
            }

            // ok: just in case Awake will be called twice
            windowedWidth = viewWidth;
            windowedHeight = viewHeight;

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:

                    // On mobile the native aspect comes from the current size, so fullscreen
                    // scaling stays 1.
                    nativeAspect = (float) windowedWidth / (float) windowedHeight;

                    fullscreenWidth = windowedWidth;
                    fullscreenHeight = windowedHeight;

                    break;
                default:

                    // If Fullscreen: Enable an auto sizing resolution == Desktop size
                    bool checkfs = ScreenStateStore.IsFullscreen();
                    // In windowed start, fullscreen uses the native maximum. In fullscreen start
                    // the stored size is kept, with scaling by its aspect against native, e.g. 4:3
                    // on a 16:9 native size gives 0.75.
                    if (!checkfs && Screen.resolutions.Count() > 0)
                    {
                        fullscreenWidth = maxX;
                        fullscreenHeight = maxY;
                    }
                    else
                    {
                        fullscreenWidth = ScreenStateStore.CurrentWidth();
                        fullscreenHeight = ScreenStateStore.CurrentHeight();
                        float aspect = (float) fullscreenWidth / (float) fullscreenHeight;
                        ApplyScaling( aspect / nativeAspect, fullscreenWidth, fullscreenHeight );
                    }

                    break;
            }
        }

        /// <summary>
        /// @brief Update the cached screen resolutions and updates all other objects that are
        /// using relative screen sizes (e.g. fullscreen cameras).
        /// <para>
        /// This method must be called after a resolution change!
        /// </para>
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            this.BindStateListWithCallbacks<CameraFullscreenAspect>( fullscreenAspects, this.UpdateAspect, null );
        }

        /// <summary>
        /// @brief Updates screen size
        /// </summary>
        /// <para>
        /// Polls the Unity Screen.* params, so we can see changes in desktop or programmatical resolution changes (only for win and mac).
        /// </para>
        public override void Tick()
        {
            base.Tick();

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                    break;
                default:

                    int width = Screen.width;
                    int height = Screen.height;

                    // On a size change the current scaling is reapplied to the new width and
                    // height.
                    if (viewWidth != width || viewHeight != height
                    ) // eigentlich nur resolution, aber sollte auch reichen
                    {
                        this.ApplyScaling( screenScaling, width, height );
                    }

                    viewWidth = width;
                    viewHeight = height;
                    break;
            }

            SyncWithScreen();
        }

        /// <summary>
        /// @brief Changes the resolution to the windowed resolution and disables fullscreenmode.
        /// </summary>
        public void ApplyWindowedMode()
        {
            // While the resolution is fixed, neither mode switch changes anything.
            if (Core.Logger.IsResolutionFixed())
            {
                return; // windowed resolution changes must stay in physical pixels.
            }

            this.ApplyScaling( 1.0f, this.windowedWidth, this.windowedHeight );
            ScreenStateStore.SetScreenResolution( this.windowedWidth, this.windowedHeight, false );
        }

        public void ApplyFullscreenMode()
        {
            if (Core.Logger.IsResolutionFixed() || Application.isEditor)
            {
                return;
            }

            // Scaling is the ratio of the chosen aspect to the native aspect. It is 1 when they
            // match, which makes ApplyScaling drop the scaled width.
            float aspect = (float) fullscreenWidth / (float) fullscreenHeight;
            this.ApplyScaling( aspect / nativeAspect, fullscreenWidth, fullscreenHeight );
            ScreenStateStore.SetScreenResolution( fullscreenWidth, fullscreenHeight, true );
        }

        /// <summary>
        /// Returns the global instance this singleton class.
        /// </summary>
        public static ScreenManager GetInstance()
        {
            // The bool cast uses Unity's destroyed-object check. The object cast below detects a
            // reference to a destroyed instance that is still held.
            if ((bool) instance)
            {
                return instance;
            }

            // Workaround: Stupid unity destroys objects for some edge cases without an option to reliably get
            // notified about it, so we cannot uncreate the singleton.
            if ((object) instance != null)
            {
                Core.Logger.Log( "ScreenManager destroyed but singleton left over" );
            }

            return instance = SceneState.TickGuarded<ScreenManager>();
        }

        /// <summary>
        /// @brief Initilizes additional intitial screen values.
        /// </summary>
        protected virtual void OnScreenInit()
        {
        }

        /// <summary>
        /// @brief Lets the screen state store persist pending resolution changes.
        /// </summary>
        public void OnRenderObject()
        {
            ScreenStateStore.Update();
        }

        /// <summary>
        /// @brief The actual aspect ratio. E.g. the 16:9 value.
        /// <para>Gets the Aspect Ratio. In difference to Screen.AspectRatio it also works on the iPhone and is not related</para>
        /// <para>to the current orientation. I.e. It's always the Ratio for the portait mode. For good behaviour in landscape </para>
        /// <para>mode this is needed for some iPad-Hacks (game aspect ratio is not same as screen ratio)!</para>
        /// </summary>
        /// <returns>Value as width/height ratio.</returns>
        public float GetDepth()
        {
            if (aspectRatio > 0.0f)
            {
                return this.aspectRatio;
            }

            // Without a computed aspect, width over height is used. A height of 0 gives infinity
            // or NaN.
            return (float) ScreenManager.ScreenWidth() / (float) ScreenManager.ResetSubstate();
        }

        /// <summary>
        /// Changes the resolution to given values and fullscreen to boolean value.
        /// Updates screen resolution.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="fullscreen"></param>
        public void SetResolution( int width, int height, bool fullscreen )
        {
            if (Core.Logger.IsResolutionFixed())
            {
                return; // changes must stay in physical pixels.
            }

            // Windowed and fullscreen targets are both set to the same size before the mode is
            // applied.
            this.windowedHeight = height;
            this.windowedWidth = width;
            this.fullscreenHeight = height;
            this.fullscreenWidth = width;

            if (fullscreen)
            {
                ApplyFullscreenMode();
            }
            else
            {
                ApplyWindowedMode();
            }
        }


        #region Private_methods

        /// <summary>
        /// @brief Fullscreen switch
        /// </summary>
        public void GetActivationLevel()
        {
            if (!Screen.fullScreen)
            {
                ApplyFullscreenMode();
            }
            else
            {
                ApplyWindowedMode();
            }
        }

        /// @brief To be called when a nodescaling aspect changes size,
        /// <para>After being called, each nodescaling aspect will update its components transform,
        /// to properly match the new screensize.</para>
        private void UpdateAspect( CameraFullscreenAspect aspect )
        {
            // Cameras are set only while scaling is active; at scale 1 they keep their own aspect.
            if (screenScaling != 1.0f)
            {
                aspect.SetAspect( aspectRatio );
            }
        }

        private void SyncWithScreen()
        {
            if (Core.Logger.IsResolutionFixed() || Core.Logger.GetPlatformBehaviour() != UnknownPlatformBehaviour.WARNING ||
                ScreenStateStore.IsResolutionSettled() == false)
            {
                return;
            }

            // Only mismatches from outside are followed. A change in the fullscreen flag, or any
            // size change while windowed, is re-applied with the stored size. Fullscreen size
            // drift alone is ignored.
            if (ScreenStateStore.IsFullscreen() != Screen.fullScreen
                || ScreenStateStore.CurrentHeight() != Screen.height
                || ScreenStateStore.CurrentWidth() != Screen.width)
            {
                if (ScreenStateStore.IsFullscreen() != Screen.fullScreen ||
                    !ScreenStateStore.IsFullscreen())
                {
                    this.SetResolution( ScreenStateStore.CurrentWidth(), ScreenStateStore.CurrentHeight(),
                            Screen.fullScreen );
                }
            }
        }

        /// <summary>
        /// Sets HighResolution and Resolution. Updates screen resolution
        /// This only effects dynamically created graphics, but not
        /// pregenerated (bitmap) graphics!
        /// Use GUI.matrix for transformations of pregenerated graphics
        /// As i haven't found any workarounds to resize fonts
        /// </summary>
        /// <param name="screenScaling"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void ApplyScaling( float screenScaling, int width, int height )
        {
            /**
             * Check for Division by Zero (user is playing with desktop resolutions. ;))
             */
            if (screenScaling <= 0.0f)
            {
                return;
            }

            this.screenScaling = screenScaling;

            if (screenScaling == 1.0f)
            {
                this.scaledWidth = 0;
                this.aspectRatio = (float) width / (float) height;
            }
            else
            {
                // Example: scaling 0.75 and width 1440 gives a scaled width of 1920.
                this.scaledWidth = (int) (1 / this.screenScaling * width);
                this.aspectRatio = (float) this.scaledWidth / (float) height;
            }

            // update explicitly camera for physical screen configuration
            UpdateCameras();
        }

        // update camera screen configuration
        private void UpdateCameras()
        {
            // At scale 1 each camera's aspect is reset; otherwise every camera gets the scaled
            // aspect.
            foreach (CameraFullscreenAspect aspect in fullscreenAspects)
            {
                if (this.screenScaling == 1.0f)
                {
                    aspect.ResetAspect();
                }
                else
                {
                    aspect.SetAspect( this.aspectRatio );
                }
            }
        }

        #endregion // Private_methods
    };
} // end Startup
