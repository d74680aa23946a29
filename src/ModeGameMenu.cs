/*
 * Runs the menu mode. On activation it applies avatar defaults, adds the stored substate or
 * MainMenuState, and loads the "Menu" scene; on deactivation it destroys the "Menu" object. After
 * enabling or scene loading it calls OnAllLoaded. It keeps the "CameraAds" camera so
 * EnabledCameraAds can switch it.
 */
using System;

using UnityEngine;
using Magic.Gui.Unity.Controls;
using App;
using App.Configuration;
using App.FriendDuels;
using App.Gameplay;
using App.States;
using Core;
using Startup;
using Logger = Core.Logger;
public class ModeGameMenu : ModeMenu
{
    public Magic.Gui.Unity.Controls.Image ImageBackground;
    private Camera mCameraAds;

    public String MessageOfTheDay = string.Empty;

    /// <summary>
    /// The screen the menu opens in place of the main menu: the one ChangeToState recorded, or the
    /// one that was open when play started.
    /// </summary>
    private SceneState any {
        get { return mSubState as SceneState; }
    }
    public ModeGameMenu()
    {

    }

    public bool EnabledCameraAds {
        get {
            // Reads false and ignores writes while no CameraAds camera was found, or after
            // OnDeactivate cleared it.
            return mCameraAds != null && mCameraAds.enabled;
        } set {
            if (mCameraAds != null) {
                mCameraAds.enabled = value;
            }
        }
    }


    public override void OnModeSelected()
    {
		// Set before base.OnModeSelected, so it is already in place while the base selection runs.
		SceneState.TickGuarded<App.States.LoadingScreen>().ImmediateLoad = true;
        base.OnModeSelected();
    }

    protected override void ApplyPlatformScreens()
    {
        SceneState.TickGuarded<RegisterBasicScreen>();
    }

    public override void OnDeactivate()
    {
        mCameraAds = null;
		UnityEngine.Object.Destroy (GameObject.Find("Menu"));

		base.OnDeactivate();
    }
	
	public override void OnActivate ()
	{
		base.OnActivate ();

		AvatarProfile.Instance().ApplyDefaults();

		// MainMenuState is used only when any is null.
		AddChild (any??SceneState.TickGuarded<MainMenuState>());


		LoadScene2 ("Menu", false);
	}

    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        // OnAllLoaded runs from both this method and OnSceneLoaded, so an override may see more
        // than one call.
        OnAllLoaded();
        SceneState.LogStateMessage("menu", null);
        GameObject cameraAdsObject = GameObject.Find("CameraAds");
        if (cameraAdsObject != null) {
            mCameraAds = cameraAdsObject.GetComponent<Camera>();
        }
    }


    protected override void OnSceneLoaded(string guiMenu)
    {
        base.OnSceneLoaded(guiMenu);
        OnAllLoaded();
    }

    public override void SetHelpVisible(bool useFade)
    {
        // Help is not shown on the mobile platform.
        if (Logger.I() != MagicPlatform.MOBILE) {
            base.SetHelpVisible(useFade);
        }
    }

    protected virtual void OnAllLoaded()
    {
        Logger.A("Menu", true);
    }


    public void SetBackgroundTexture(string co)
    {
        Texture2D texture = ResourceLoader.A(this, "Gui/Textures/" + co) as Texture2D;
        if (ImageBackground != null) {
            ImageBackground.A(texture);
        } else {
            Logger.a("ImageBackground is null");
        }
    }
}
