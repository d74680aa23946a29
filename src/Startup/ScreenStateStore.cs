using System;
using Core;
using UnityEngine;

namespace Startup
{
/// <summary>
/// This class untouches the Screen class from any modifications it has done.
/// <para>Changes can not be easily reverted due to the os changing features based on the configuration.</para>
/// </summary>
    public class ScreenStateStore
    {
        private static bool fullscreen = false;
        private static int height;
        private static readonly string FullscreenKey = "fullscreen";
        private static readonly string HeightKey = "height";
        private static readonly string WidthKey = "width";
        private static readonly string UnityFullscreenKey = "Screenmanager Is Fullscreen mode";
        private static readonly string UnityHeightKey = "Screenmanager Resolution Height";
        private static readonly string UnityWidthKey = "Screenmanager Resolution Width";

        private static bool enabled = false;
        private static bool useStoredValues = false;
        private static bool resolutionChangePending = false;
        private static bool saveAfterChange = false;
        private static int width = 0;

        /// <summary>
        /// Gets whether its currently enabled based on configuration
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.SpecialName]
        public static bool IsFullscreen()
        {
            // While stored values are in use, these getters report the requested state instead of
            // the live Screen values, even before a change has applied.
            return useStoredValues ? fullscreen : Screen.fullScreen;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static int CurrentHeight()
        {
            return useStoredValues ? height : Screen.height;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static int CurrentWidth()
        {
            return useStoredValues ? width : Screen.width;
        }

        /// <summary>
        /// Returns whether the last requested resolution change has been applied
        /// </summary>
        public static bool IsResolutionSettled()
        {
            // Without persistence, a change counts as settled once the fullscreen flag matches;
            // the size is not checked.
            if (!enabled)
            {
                if (resolutionChangePending)
                {
                    if (Screen.fullScreen != fullscreen)
                    {
                        return false;
                    }

                    resolutionChangePending = false;
                }
            }
            else
            {
                if (resolutionChangePending)
                {
                    // With persistence, a change is taken as applied only after the engine has
                    // written at least one of its own screen preference keys. On macOS the
                    // fullscreen flag must also match.
                    if (!PlayerPrefs.HasKey( UnityFullscreenKey ) && !PlayerPrefs.HasKey( UnityWidthKey ) && !PlayerPrefs.HasKey( UnityHeightKey ))
                    {
                        return false;
                    }

                    if (Application.platform == RuntimePlatform.OSXPlayer && Screen.fullScreen != fullscreen)
                    {
                        return false;
                    }

                    resolutionChangePending = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the preferences written by Unity once the resolution has settled
        /// </summary>
        public static void ClearPrefsIfSettled()
        {
            if (IsResolutionSettled())
            {
                DeleteUnityPrefs();
            }
        }

        /// <summary>
        /// Only valid at game start
        /// </summary>
        /// <param name="enable">Enables Or Disables the whole thing</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="isFullscreen"></param>
        public static void Initialize( bool enable, int width, int height, bool isFullscreen )
        {
            // Persistence works only under the WARNING platform behaviour, and only when enable is
            // set.
            if (enable && Core.Logger.GetPlatformBehaviour() == UnknownPlatformBehaviour.WARNING)
            {
                enabled = true; // enables everything

                useStoredValues = true;

                string[] args = Environment.GetCommandLineArgs();
                foreach (string text in args)
                {
                    // A -popupwindow argument keeps the launch resolution instead of the stored
                    // one.
                    if (text.Contains( "-popupwindow" ))
                    {
                        useStoredValues = false; // not applying window resolution on game start

                        break;
                    }
                }

                // On the first run, the given defaults are saved.
                if (useStoredValues && !LoadPrefs())
                {
                    PlayerPrefs.SetInt( FullscreenKey, isFullscreen ? 1 : 0 );
                    PlayerPrefs.SetInt( HeightKey, height );
                    PlayerPrefs.SetInt( WidthKey, width );
                    PlayerPrefs.Save();
                }
            }
            else
            {
                enabled = false;
                useStoredValues = false;
            }
        }

        /// <summary>
        /// Updates the Player Preferences with the current one, or applies the stored ones, if present (preferences)
        /// </summary>
        public static void RestoreResolution()
        {
            if (!enabled)
            {
                return;
            }

            // The engine's own screen keys are removed so that they do not override the stored
            // values on the next launch.
            DeleteUnityPrefs();

            if (useStoredValues)
            {
                if (!LoadPrefs())
                {
                    fullscreen = Screen.fullScreen;
                    height = Screen.height;
                    width = Screen.width;

                    // saving preferences here
                    SavePrefs();
                    return;
                }

                SetScreenResolution( CurrentWidth(), CurrentHeight(), IsFullscreen() );
            }
        }

        /// <summary>
        /// Changes the resolution to given values and fullscreen to boolean value.
        /// Updates screen resolution.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="fullscreen"></param>
        public static void SetScreenResolution( int width, int height, bool fullscreen )
        {
            // The requested values are stored before any early return, so CurrentWidth,
            // CurrentHeight and IsFullscreen report them at once.
            ScreenStateStore.fullscreen = fullscreen;
            ScreenStateStore.width = width;
            ScreenStateStore.height = height;
            if (!enabled)
            {
                if (Screen.fullScreen == fullscreen && Screen.width == width && Screen.height == height)
                {
                    return;
                }

                resolutionChangePending = true;
                Screen.SetResolution( width, height, fullscreen ); // fullscreen changing and resolution is possible
                return;
            }

            DeleteUnityPrefs();

            // If the screen already matches, nothing is pending, so the values are saved now
            // instead of in Update.
            if (Screen.fullScreen == fullscreen && Screen.width == width && Screen.height == height)
            {
                SavePrefs();
                return;
            }

            resolutionChangePending = true;
            Screen.SetResolution( width, height, fullscreen ); // fullscreen changing and resolution is possible
            // Saving waits in Update until IsResolutionSettled reports the change applied.
            saveAfterChange = true;
        }

        /// <summary>
        /// Saves the preferences once a requested resolution change has settled
        /// </summary>
        public static void Update()
        {
            if (!enabled || !saveAfterChange)
            {
                return;
            }

            if (!IsResolutionSettled())
            {
                return;
            }

            DeleteUnityPrefs();
            SavePrefs();
            saveAfterChange = false;
        }

        /// <summary>
        /// Reverts the changes done to the device by the Screen class from unity
        /// </summary>
        private static void DeleteUnityPrefs()
        {
            if (!enabled)
            {
                return;
            }

            PlayerPrefs.DeleteKey( UnityFullscreenKey );
            PlayerPrefs.DeleteKey( UnityHeightKey );
            PlayerPrefs.DeleteKey( UnityWidthKey );
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Loads from the Player Preferences the current settings saved, if any.
        /// </summary>
        private static bool LoadPrefs()
        {
            if (!enabled)
            {
                // With persistence off this always reports success, so callers never write
                // defaults.
                return true;
            }

            if (!PlayerPrefs.HasKey( FullscreenKey ) || !PlayerPrefs.HasKey( WidthKey ) || !PlayerPrefs.HasKey( HeightKey ))
            {
                return false;
            }

            fullscreen = PlayerPrefs.GetInt( FullscreenKey ) == 1;
            height = PlayerPrefs.GetInt( HeightKey );
            width = PlayerPrefs.GetInt( WidthKey );

            return true;
        }

        /// <summary>
        /// Saves to the Player Preferences the current settings given here
        /// </summary>
        private static void SavePrefs()
        {
            if (!useStoredValues)
            {
                return;
            }

            PlayerPrefs.SetInt( FullscreenKey, fullscreen ? 1 : 0 );
            PlayerPrefs.SetInt( HeightKey, height );
            PlayerPrefs.SetInt( WidthKey, width );
            PlayerPrefs.Save();
        }
    }
}
