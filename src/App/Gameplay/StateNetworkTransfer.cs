/*
 * Runs a queued batch of network commands as a modal scene state with a busy dialog and error
 * dialogs. Commands, or a login or register setup, are queued before activation. OnActivate calls
 * StartTransfer, which opens or reuses a connection and hands the queue to the sender. Each
 * finished command comes back through OnChildRemoved(object), which counts it and removes the
 * state once the whole queue has returned without an abort. Connection events come through OnEvent
 * and switch to an error canvas. When a relogin is needed, the queued commands are parked in
 * cl_restore_List and sent after LoginSuccessMessage arrives.
 */
using System;
using System.Collections.Generic;
using Ads;
using App.States;
using App2;
using Client;
using ClientUpdate;
using Core;
using H;
using Magic.Game;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Physics;
using Startup;
using i;
using J;
using U = UnityEngine;
namespace App.Gameplay {
	public class StateNetworkTransfer : SceneState {
		// states variables
		private 			bool 		bIsBusy = false;
		/// <summary>
		/// The live sender. Login and ConnectAnonymous replace it, and Disconnect closes it and
		/// sets it to null.
		/// </summary>
		private 			DigaCommandSender 		cNetworkManager;
		private 			CommandList 			clList;
		private 			bool 		bIsErrorState = false;
		/// <summary>
		/// Holds the caller's commands while a relogin runs with an empty clList. It is non-null
		/// only between StartTransfer's relogin branch and the LoginSuccessMessage or
		/// FinishTransfer that puts it back.
		/// </summary>
		private 			CommandList 			cl_restore_List = null;
		/// <summary>
		/// True until something is appended. The first AppendCommand after that swaps in a fresh
		/// list, so a finished transfer's list is never appended to. OnDeactivate sets it back to
		/// true.
		/// </summary>
		private 			bool		bCmdList_Empty = true;
		private 			bool		bIsAborted;
		/// <summary>
		/// Counts queued commands whose completion has arrived. The transfer is complete when this
		/// equals the clList count.
		/// </summary>
		private 			int 		iCommandNum = 0;
		/// <summary>
		/// The connect step StartTransfer runs before sending. If it is null, the existing
		/// connection is reused or a relogin is set up.
		/// </summary>
		private 			System.Action	actionSuccess = null;
		/// <summary>
		/// Runs on OK and Cancel and in OnChildRemoved(ref bool). It is OnNetworkCheck unless a
		/// refused login with an invalid version swaps in OnInvalidVersion.
		/// </summary>
		private 			System.Action	actionNetworkCheck = null;
		/// <summary>
		/// When true, OnEvent treats any further connection event as final and finishes the
		/// transfer at once.
		/// </summary>
		public bool					IsErrorShown = false;
		private 			Canvas 		CanvasCurrent;
		/// <summary>
		/// Text shown on the busy dialog instead of the default translated text.
		/// </summary>
		public 				string		PendingMessage;
		// GUI
		public Canvas 				CanvasCancel;
		public Canvas 				CanvasCancelRetry;
		public Canvas 				CanvasOk;
		[PlatformAttribute(new MagicPlatform[] { })]
		public Image 				ImageSpinner;
		[PlatformAttribute(new MagicPlatform[] { })]
		public Image 				ImageWarning;
		public Text 				Text;
		SpinnerAnimator				cSpinner;
		public override void Awake() {
			base.Awake();
			// Starts with an empty list, so clList is never null for the accessors and the Add
			// methods.
			SetCommandQueue(new CommandList());
			cl_restore_List = null;
		}
		public override void OnChildRemoved(ControlNode q) {
			base.OnChildRemoved(q);
			if (q is VersionCheckState) {
				RemoveSelf();
			}
		}
		/// <summary>
		/// Resets the per-transfer fields so the next activation starts fresh. clList itself is
		/// kept, so callers can still read results with GetChildrenOfType after this state is
		/// removed.
		/// </summary>
		public override void OnDeactivate() {
			Timers.A();
			SceneState.TickGuarded<MenuBarManager>().RequestStateChange(this);
			base.OnDeactivate();
			actionSuccess = null;
			iCommandNum = 0;
			bCmdList_Empty = true;
			IsErrorShown = false;
			PendingMessage = string.Empty;
		}
		/// <summary>
		/// The GUI is built one second after activation. If the transfer finishes first, ShowGui
		/// finds the state inactive and returns, so fast transfers show no dialog.
		/// </summary>
		public override void OnActivate() {
			base.OnActivate();
			cSpinner = new SpinnerAnimator(null);
			SetRegistered(true);
			KeepActive = false;
			SetIsBusy(false);
			// Restored on every activation so an earlier swap to OnInvalidVersion does not carry
			// over.
			actionNetworkCheck = new System.Action(OnNetworkCheck);
			SetPropagatesDisable(true);
			Timers.A(new System.Action(ShowGui), 1.0);
			StartTransfer();
		}
		public override void OnEvent(object q, ref bool r) {
			base.OnEvent(q, ref r);
			// Once an error dialog is up, any further command event ends the transfer at once;
			// only a refused login keeps the connection open.
			if( IsErrorShown && ( q is ConnectFailedEvent || q is InvalidAnswerEvent || q is ConnectionLostEvent || q is LoginRefusedEvent ) ){
				if( !(q is LoginRefusedEvent) )
					Disconnect();
				SetIsAborted(true);
				SetIsErrorState(true);
				FinishTransfer();
			}
			else if (q is LoginSuccessMessage && clList.a() == 0) {
				if (cl_restore_List != null && cl_restore_List.a() > 0) {
					Logger.B(LogCat.NETWORK,"StateNetworkTransfer: relogin successfull");
					SetCommandQueue(cl_restore_List);
					cl_restore_List = null;
					iCommandNum = 0;
					actionSuccess = null;
					StartTransfer();
				}
				else {
					FinishTransfer();	
				}
			}
			else if (q is ConnectFailedEvent) {
				// Error branches call ShowGui at once instead of waiting for the timer, then
				// replace the busy text and show the OK canvas.
				SetIsAborted(true);
				SetIsErrorState(true);
				ShowGui();
				Text.A(StringTable.Translate(Text.GetFullId() + ".ConnectFailed"));
				SetDialog(CanvasOk);
			}
			else if (q is InvalidAnswerEvent) {
				SetIsAborted(true);
				SetIsErrorState(true);
				ShowGui();
				Text.A(StringTable.Translate(Text.GetFullId() + ".ConnectionClosed"));
				SetDialog(CanvasOk);
			}
			else if (q is ConnectionLostEvent) {
				SetIsAborted(true);
				SetIsErrorState(true);
				ShowGui();
				Text.A(StringTable.Translate(Text.GetFullId() + ".ConnectionError"));
				// Offers Retry only when the connection's F() reports true; otherwise only OK is
				// offered.
				if( GetActiveConnection().F() )
					SetDialog(CanvasCancelRetry);
				else
					SetDialog(CanvasOk);
			}
			else if (q is LoginRefusedEvent) {
				LoginRefusedEvent infoMessage = q as LoginRefusedEvent;
				SetIsAborted(true);
				SetIsErrorState(true);
				ShowGui();
				Text.A(infoMessage.atI);
				SetDialog(CanvasOk);
				// For an invalid version, OK runs OnInvalidVersion instead of simply finishing.
				if( infoMessage.ath == GhostData.ErrorCodes.ERROR_INVALIDVERSION  ){
					actionNetworkCheck = new System.Action( OnInvalidVersion );
				}
			}
			// Any abort set above unregisters the state; StartTransfer and RetryTransfer register
			// it again.
			if (GetIsAborted()) {
				SetRegistered(false);
			}
		}
		/// <summary>
		/// Sets q to true, and runs the current handler only if the canvas on screen has an
		/// enabled, visible ButtonCancel.
		/// </summary>
		public override void OnChildRemoved(ref bool q) {
			q = true;
			Canvas	pActiveCanvas = CanvasCurrent; //!< The current Canvas
			Button	pOkCancelButton = pActiveCanvas.GetControlById<Button>("ButtonCancel");
			if( null != pOkCancelButton && pOkCancelButton.IsEnabled() && pOkCancelButton.IsVisible ){
				actionNetworkCheck();
			}
		}
		/// <summary>
		/// Handles one completed command, matched by reference against the queue. A failed command
		/// still counts but sets the abort flag, so the transfer does not finish and waits for OK.
		/// Example: with 3 queued and none failed, the third completion makes iCommandNum 3 and
		/// FinishTransfer runs.
		/// </summary>
		public override void OnChildRemoved (object q) {
			GhostData pCommand = (GhostData)q;
			for (int i = 0; i < clList.a(); i++) {
				if (clList.A(i) == pCommand) {
					iCommandNum++;
					if (pCommand.E()) {
						ShowGui();
						SetIsAborted(true);
						// Treats the command's error text as a string-table key and falls back to
						// the raw text when there is no translation.
						string sError = StringTable.TranslateOrDefault(pCommand.B(), string.Empty);
						if (string.IsNullOrEmpty(sError)) {
							sError = pCommand.B();
						}
						Text.A(sError);
						SetDialog(CanvasOk);
						Logger.a(LogCat.NETWORK,(pCommand.b()) + ": (" + pCommand.a() +") " +pCommand.B());
					}
					else if (pCommand is StatsDigaRequest) {
						SceneState.TickGuarded<AdManager>().GetParent();
					}
					break;
				}
			}
			if ( !GetIsAborted() && clList.a() > 0 && clList.a() == iCommandNum) {
				RememberNetworkCorrection();
				FinishTransfer();
			}
			base.OnChildRemoved(q);
		}
		/// <summary>
		/// Before finishing, copies the connection's atK flag into the current profile's ShowAgb,
		/// but only when a connection exists.
		/// </summary>
		private void RememberNetworkCorrection(){
			DigaCommandSender networkMgr = SceneState.TickGuarded<StateNetworkTransfer>().GetActiveConnection();
			if( null != networkMgr)
				SceneState.TickGuarded<ProfileStore>().GetCurrentProfile().Player.ShowAgb = networkMgr.atK;
		}
		public override void Tick() {
			base.Tick();
			if( cSpinner != null )
				cSpinner.Update();
		}
		/*
			Add a command to command list
		*/
		public void AddCommand(GhostData q) {
			if (IsActive())
				Logger.A("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
			AppendCommand(q);
		}
		/*
			Add a login command to command list
		*/
		public void AddLoginCommand (string login, string password) {
			// Queues no command. It only arranges for StartTransfer to log in with these
			// credentials.
			SetupLogin(login, password, false);
		}
		/*
			Add register command
		*/
		public void AddRegisterCommand(RegisterData register) {
			if (IsActive())
				Logger.A("StateNetworkTransfer.AddCommandRegister: don't add commands, if the state is active!");
			if (clList.a() > 0) {
				if (!bCmdList_Empty)
					Logger.a("StateNetworkTransfer.SetActionRegister: pending client commands detected -> clearing");
				SetCommandQueue(new CommandList());
				cl_restore_List = null;
			}
			actionSuccess = new System.Action(ConnectAnonymous);
			clList.A(new RegisterCommand(SceneState.TickGuarded<StateNetworkTransfer>(), register));
			bCmdList_Empty = false;
		}
		/*
			Add a list of commands to command list
		*/
		public void OnChildRemoved(List<GhostData> q) {		
			for (int i = 0; i < q.Count; i++) {
				AddCommand(q[i]);
			}
		}
		/*
			Add a offline command to command list
		*/
		public void AddOfflineCommand(GhostData q) {
			if (IsActive())
				Logger.A("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
			actionSuccess = new System.Action(ConnectAnonymous);
			AppendCommand(q);
		}
		/*
			Get a certain command
		*/
		public T GetChildrenOfType<T>() where T : GhostData {
			for (int i = 0; i < clList.a(); i++) {
				if (clList.A(i) is T) {
					return clList.A(i) as T;
				}
			}
			return default(T);
		}
		/// <summary>
		/// Collects every queued command of type T in queue order; the list is empty when none
		/// match.
		/// </summary>
		public List<T> AddSingletonChild<T>() where T : GhostData {
			List<T> collectedCommands = new List<T>();
			for (int i = 0; i < clList.a(); i++) {
				if (clList.A(i) is T) {
					collectedCommands.Add(clList.A(i) as T);
				}
			}
			return collectedCommands;
		}
		/*
			Check if command list is empty
		*/
		public bool CreateScriptProxy() {
			return clList.a() == 0;
		}
		/*
			Check if a register command is pending
		*/
		public bool PreUpdate() {
			return GetChildrenOfType<RegisterCommand>() != null;
		}
		/*
			Open a connection and log in
		*/
		private void Login(string sUserName, string sPassword) {
			Disconnect();
			AppSettings cSettings = SceneState.TickGuarded<AppSettings>();
			SetActiveConnection(new DigaCommandSender(new DigaCallback(this), cSettings.b(0), 0, cSettings.edition.FacebookGame));
			XmlUserConfig cConfig = SceneState.TickGuarded<UserConfigStore>().GetConfig();
			GetActiveConnection().atJ = sUserName;
			GetActiveConnection().atj = sPassword;
			GetActiveConnection().atn = cConfig.Language;
			GetActiveConnection().atN = cSettings.edition.Id;
			GetActiveConnection().atp = cSettings.BuildVersionKey();
			GetActiveConnection().atP = string.Empty;
			GetActiveConnection().ato = string.Empty;
			GetActiveConnection().atO = 1;
			GetActiveConnection().A(true);
		}
		/*
			Open a connection without login
		*/
		private void ConnectAnonymous() {
			Disconnect();
			AppSettings cSettings = SceneState.TickGuarded<AppSettings>();
			SetActiveConnection(new DigaCommandSender(new DigaCallback(this), cSettings.b(0), 0, cSettings.edition.FacebookGame));
			GetActiveConnection().A(false);
		}
		/// <summary>
		/// Ignores null. It makes this state the command's owner, and the first append after a
		/// finished transfer starts a new list and drops the parked one.
		/// </summary>
		private void AppendCommand(GhostData q) {
			if (q != null) {
				q.asl = this;
				if (bCmdList_Empty) {
					SetCommandQueue(new CommandList());
					cl_restore_List = null;
					bCmdList_Empty = false;
				}
				clList.A(q);
			}
		}
		/*
			Setup the network transfer to log in
		*/
		private void SetupLogin(string login, string password, bool relognOnly) {
			LoginRequest cmd = new LoginRequest();
			cmd.UserName = login;
			cmd.Password = password;
			cmd.Owner = this;
			if (!relognOnly) {
				if (IsActive()) {
					Logger.A("31");
				}
			}
			if (clList.a() > 0) {
				if (bCmdList_Empty == false) {
					Logger.a("StateNetworkTransfer.AddCommandLogin: pending client commands detected -> clearing");
				}
				SetCommandQueue(new CommandList());
				cl_restore_List = null;
			}
			actionSuccess = new System.Action(cmd.Run);
		}
		/*
			Retry the transfer with the current connection
		*/
		private void RetryTransfer () {
			SetDialog(CanvasCancel);
			if( GetActiveConnection () != null) {
				Text.A(string.IsNullOrEmpty(PendingMessage) ? StringTable.Translate(Text.GetFullId()) : PendingMessage);
				SetIsAborted(false);
				SetIsErrorState(false);
				SetRegistered(true);
				if(  clList.a() > 0 )
					GetActiveConnection().b();
				else 
					StartTransfer();
			}
		}
		private void Disconnect() {	
			if (GetActiveConnection() != null) {
				GetActiveConnection().a();
				SetActiveConnection(null);
			}
		}
		/// <summary>
		/// Puts back any parked commands so clList again holds the caller's commands when the state
		/// is removed.
		/// </summary>
		private void FinishTransfer() {
			if( cl_restore_List != null ) {
				SetCommandQueue(cl_restore_List);
				cl_restore_List = null;
			}
			Timers.A();
			RemoveSelf();
		}
		/// <summary>
		/// Closes the connection and marks the state aborted and busy, so GetIsAborted reports the
		/// cancellation to the parent.
		/// </summary>
		private void OnNetworkCheck () {
			Disconnect();
			SetIsAborted(true);
			SetIsBusy(true);
			FinishTransfer();
		}
		/// <summary>
		/// Unlike OnNetworkCheck, it does not call FinishTransfer itself. It resets the update
		/// download and hands over to a VersionCheckState.
		/// </summary>
		private void OnInvalidVersion() {
			Disconnect();
			SetIsAborted(true);
			SetIsBusy(true);
			SceneState.TickGuarded<UpdateManager>().ResetDownload();
			PreUpdate<VersionCheckState>().OnChildRemoved((System.Action)null);
		}
		/// <summary>
		/// Decides how to connect, then sends. Example: 2 commands queued, no live connection,
		/// non-default profile. The 2 are parked, a login with the stored nickname and password
		/// runs, and nothing is sent yet. After LoginSuccessMessage they are restored, this runs
		/// again, and both are sent. With the default profile no login happens, and the missing
		/// connection logs and finishes.
		/// </summary>
		private void StartTransfer()
		{
			SetIsAborted(false);
			SetIsErrorState(false);
			SetRegistered(true);
			if ( actionSuccess == null ){
				if( clList.a() == 0 ){		//< if no action add by user then no yet defined -> back to game
					FinishTransfer();
					return;
				}
				else
				{
					if( null == GetActiveConnection() || !GetActiveConnection().C() )	//< But in case we have commands, we have o loop back to login procedure
					{
						Magic.Game.Common.Profile.XmlProfile hProfile = SceneState.TickGuarded<ProfileStore>().GetCurrentProfile();
						if( !hProfile.IsDefaultProfile )
						{
							Logger.B(LogCat.NETWORK,"StateNetworkTransfer: relogin necessary");
							cl_restore_List = clList;
							// The queue is emptied before SetupLogin, so its clearing branch is
							// skipped and the parked list is kept.
							SetCommandQueue(new CommandList());
							SetupLogin(hProfile.Player.Nickname,hProfile.Player.Password,true);
						}
					}
				}		
			}
			if( actionSuccess != null )
				actionSuccess();
			// Reset before sending so completion counting starts from zero for this send.
			iCommandNum = 0;
			if (clList.a() > 0) {
				if (GetActiveConnection() != null) {
					GetActiveConnection().A(clList);
				} else {
					Logger.a(LogCat.NETWORK,"StateNetworkTransfer: no protocol, might caused by: AddCommand without online profile");
					FinishTransfer();
					return;
				}
			}
		}
		/// <summary>
		/// Builds the dialog only once. It returns when the state is inactive or a substate already
		/// exists, so the delayed timer and an error path cannot build it twice.
		/// </summary>
		private void ShowGui () {   
			if( !IsActive() )
				return;
			if( GetNextSibling() != null )
				return;
			// Register me to GUI-Events
			SceneState.TickGuarded<MenuBarManager>().ChangeToState(this);
			// GuiReader
			ChangeActiveSubstate(GuiReader.A(this, "StateNetworkTransfer"));
			if (GetNextSibling() != null) {
				GetNextSibling().a();
			}
			if (ImageSpinner != null) {
				cSpinner.Image = ImageSpinner;
			}
			SetDialog(CanvasCancel);
			if (!string.IsNullOrEmpty(PendingMessage) ) {
				Text.A(PendingMessage);
			}
			SetPropagatesDisable(false);
			KeepActive = true;
		}
		/// <summary>
		/// Hides all three canvases and shows one. The spinner runs only on the busy canvas, and
		/// the warning image is shown on both error canvases. Button handlers are attached again on
		/// every switch.
		/// </summary>
		private void SetDialog(Canvas pNewDialog) {
			if (pNewDialog == CanvasCancel) {
				cSpinner.Start();
			} else {
				cSpinner.a();
			}
			CanvasOk.IsVisible = CanvasCancel.IsVisible = CanvasCancelRetry.IsVisible = false;
			pNewDialog.IsVisible = true;
			CanvasCurrent = pNewDialog;
			if( ImageWarning != null )
			{
				if( CanvasCurrent == CanvasCancel )
					ImageWarning.IsVisible = false;
				else if( CanvasCurrent == CanvasCancelRetry )
					ImageWarning.IsVisible = true;
				else if( CanvasCurrent == CanvasOk )
					ImageWarning.IsVisible	= true;
			}
			Button pButton = pNewDialog.GetControlById<Button>("ButtonOk");
			if (pButton != null) {
				pButton.aQm	 = new System.Action<Button>(this.OnButtonOk);
			}
			pButton = pNewDialog.GetControlById<Button>("ButtonCancel");
			if (pButton != null) {
				pButton.aQm	 = new System.Action<Button>(this.OnButtonCancel);
			}
			pButton = pNewDialog.GetControlById<Button>("ButtonRetry");
			if (pButton != null) {
				pButton.aQm	 = new System.Action<Button>(this.OnButtonRelogin);
			}
		}
		private void OnButtonOk (Button cButton) {
			actionNetworkCheck();
		}
		private void OnButtonCancel (Button cButton) {
			actionNetworkCheck();
		}
		private void OnButtonRelogin (Button cButton) {
			RetryTransfer();
		}
		public 	CommandList 		GetCommandQueue () 						{ return clList; }
		private void SetCommandQueue(CommandList q) { clList = q; }
		public 	bool 		GetIsBusy () 						{ return bIsBusy; }
		private void SetIsBusy(bool q) { bIsBusy = q; }
		public 	bool 		GetIsErrorState () 						{ return bIsErrorState; }
		private void SetIsErrorState(bool q) { bIsErrorState = q; }
		public 	bool 		GetIsAborted () 						{ return bIsAborted; }
		private void SetIsAborted(bool q) { bIsAborted = q; }
		public 	DigaCommandSender 		GetActiveConnection () 						{ return cNetworkManager; }
		private void SetActiveConnection(DigaCommandSender q) { cNetworkManager = q; }
		/// <summary>
		/// Stores the credentials so the deferred actionSuccess can call the private Login later.
		/// </summary>
		private sealed class LoginRequest {
			internal string					UserName;
			internal string					Password;
			internal StateNetworkTransfer	Owner;
			internal void Run() {
				Owner.Login(UserName, Password);
			}
		}
	}
}
