/*
 * Hosts mode selection and the hand-over to play. OnModeSelected first uploads appearance settings
 * marked unsaved through StateNetworkTransfer; when that transfer is removed, its success is
 * stored in OnlineSaved and play starts anyway. Otherwise the first SceneState child is detached
 * into mSubState, a loading screen is shown, unused assets are freed and GotoModePlayAction runs.
 * mExitAction then fires once, when a finished LoadingScreen is removed. Lod is switched off on
 * activation and back on in OnLateEnable, which also builds the GUI.
 */
using System;
using System.Linq;
using Core;
using Startup;
using App.States;
using App.Gameplay;
using App.Configuration;
using H;
using Magic.Game.Common.Online;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Property = Magic.Game.Common.Online.Property;

public class ModeMenu : SceneState
{
	public Action GotoModePlayAction;

	[Platform(new MagicPlatform[] { })]
	public Button ButtonHelp;
	
	[Platform(new MagicPlatform[] { })]
	public Label LabelProfileName;


	/// <summary>
	/// Tournament data belongs to the nickname that was current when it was set: the setter stamps
	/// that nickname, and the getter returns null while another profile is current.
	/// </summary>
	public global::H.TournamentInfo.TournamentData TournamentInfo
	{
		get { return mTournamentInfo != null && mTournamentInfo.LoginName == GetState<ProfileStore>().GetCurrentProfile().Player.Nickname ? mTournamentInfo : null; }
		set
		{
			if ((mTournamentInfo = value) != null) mTournamentInfo.LoginName = GetState<ProfileStore>().GetCurrentProfile().Player.Nickname;
		}
	}

	/// <summary>
	/// Set to ShowLoadingScreen by OnModeSelected and cleared after its single run.
	/// </summary>
	private Action mExitAction;

	protected ControlNode mSubState;
	private global::H.TournamentInfo.TournamentData mTournamentInfo;

	public override void OnChildRemoved(ControlNode aMessage)
	{
		var loadingScreen = aMessage as LoadingScreen;
		if (loadingScreen != null && loadingScreen.IsFinished() && mExitAction != null)
		{
			mExitAction();
			mExitAction = null;
		}

		var transfer = aMessage as StateNetworkTransfer;
		// A settings upload finished; a failed transfer leaves OnlineSaved false, and play
		// continues either way.
		if (transfer != null && transfer.GetChildrenOfType<SettingsEntry>() != null)
		{
			GetState<ProfileStore>().GetCurrentProfile().Settings.OnlineSaved = !transfer.GetIsAborted();
			ActivateSubState<LoadingScreen>();
			OnGotoModePlay();
		}

		base.OnChildRemoved(aMessage);
	}

	public override void OnActivate()
	{
		base.OnActivate();
		ApplyPlatformScreens();

		Lod.Enabled = false;
	}

	protected virtual void ApplyPlatformScreens()
	{
		if (Logger.GetPlatform() != MagicPlatform.MOBILE)
			GetState<RegisterDetailsScreen>();
		else
			GetState<RegisterBasicScreen>();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		Lod.CameraTransform = null;
		Lod.Enabled = true;

		ChangeActiveSubstate(GuiReader.Process(this, "ModeMenu"));

		if (ButtonHelp != null) ButtonHelp.mOnClick = ButtonHelp_onClick;
	}

	protected virtual void OnGotoModePlay()
	{
		// GotoModePlayAction has to be assigned before a mode is selected or a settings upload
		// finishes.
		GotoModePlayAction();
	}

	public virtual void OnModeSelected()
	{
		var profile = GetState<ProfileStore>().GetCurrentProfile();

		// Only an OnlineSaved value of exactly false triggers the upload; unset or true goes
		// straight to play.
		if (!profile.IsDefaultProfile && profile.Settings.OnlineSaved == false)
		{
			var transfer = GetState<StateNetworkTransfer>();
			transfer.AddCommand(new SettingsEntry(Property.APPEARANCE, profile.Settings.ToString()));
			transfer.IsErrorShown = true;
			AddChild(transfer);
		}
		else
		{
			mSubState = Children.OfType<SceneState>().FirstOrDefault();
			RemoveChild(mSubState);

			mExitAction = new Action(ShowLoadingScreen);
			ActivateSubState<LoadingScreen>();

			ResourceLoader.UnloadUnusedAssets();
			GC.Collect();

			OnGotoModePlay();
		}
	}

	/// <summary>
	/// Only records the sub-state and switches nothing, unlike the base method; ShowLoadingScreen
	/// calls the base version explicitly.
	/// </summary>
	public void ChangeToState(SceneState aState)
	{
		mSubState = aState;
	}

	public virtual void SetHelpVisible(bool state)
	{
		if (ButtonHelp != null)
			ButtonHelp.IsVisible = state;
	}

	public virtual void SetControlVisible(bool state)
	{
		((Control)GetNextSibling()).IsVisible = state;
	}

	public void LoginWithProfile(XmlProfile profile)
	{
		// Stored credentials make LoginMenu log in at once instead of showing its form.
		GetState<LoginMenu>().SetCredentials(profile.Player.Nickname, profile.Player.Password);
		ActivateSubState<LoginMenu>();
	}

	private void ActivateSubModule<A>() where A : SceneState
	{
		// Sub-screens open inside the first SceneState child; with no such child, nothing happens.
		SceneState x = Children.OfType<SceneState>().FirstOrDefault();

		if (x != null)
			x.ActivateSubState<A>();
	}

	private void ButtonHelp_onClick(Button aButton)
	{
		ActivateSubModule<QuickHelpScreen>();
	}

	private void ShowLoadingScreen()
	{
		base.ChangeToState(this);
		var loadingScreen = GetState<LoadingScreen>();
		// Immediate loading is requested before the screen is added, and IsResuming is cleared
		// after.
		loadingScreen.ImmediateLoad = true;
		AddChild(loadingScreen);
		loadingScreen.IsResuming = false;
	}
}
