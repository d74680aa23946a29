/*
 * Defines the game's GUI scene states: a yes/no confirm dialog, a touch-toggled debug menu, an
 * error screen, a country lookup network command, an in-app purchase flow, push message
 * registration, a license feedback dialog and a loading screen with a progress bar. Most screens
 * apply a layout with GuiReader.A in OnActivate and then assign button callbacks through aQm.
 * ConfirmScreen, ErrorScreen and PurchaseScreen call MenuBarManager.ChangeToState when they
 * activate and RequestStateChange when they deactivate. Screens close themselves with RemoveSelf.
 * Several of them also close when a particular child state they opened is removed.
 */
using Core;
using Startup;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;
using Ads;
using App2;
using Client;
using App.Configuration;
using App.Gameplay;
using H;
using i;

namespace App.States
{
    /// <summary>
    /// Modal yes/no dialog. The caller reads IsConfirmed after the dialog has removed itself.
    /// </summary>
    public class ConfirmScreen : SceneState
    {
        [Platform(new MagicPlatform[] { })]
        public Image ImageBackground;
        public Button ButtonCancel;
        public Button ButtonOk;
        public Text Text;

        private bool confirmed;

        public bool IsConfirmed()
        {
            return confirmed;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The "StateConfirm" layout is applied before the buttons below get their callbacks.
            ChangeActiveSubstate(GuiReader.A(this, "StateConfirm"));
            SceneState.aM<MenuBarManager>().ChangeToState(this);
            // Both buttons share one handler. OnButtonClicked tells them apart by reference.
            ButtonOk.aQm = OnButtonClicked;
            ButtonCancel.aQm = OnButtonClicked;
            KeepActive = true;
        }

        public override void OnDeactivate()
        {
            SceneState.aM<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        private void OnButtonClicked(Button b)
        {
            // Only ButtonOk yields true. Cancel gives false. The dialog then closes at once, so
            // the caller reads the result from a state that is no longer active.
            confirmed = b == ButtonOk;
            RemoveSelf();
        }
    }

    /// <summary>
    /// Debug overlay with two levels, a menu canvas and a functions canvas. Entries are added by
    /// taking hidden buttons, in order, from the ones already placed in each canvas's layout.
    /// </summary>
    public class DebugMenuScreen : TouchToggleState
    {
        public Canvas CanvasContent;
        public Canvas CanvasFunctions;
        public Canvas CanvasMenu;

        /// <summary>
        /// Pools of buttons not yet given an entry. AddMenuItem and AddFunction remove a button
        /// from the front as they assign it.
        /// </summary>
        protected List<Button> functionButtons;
        protected List<Button> menuButtons;

        public override void OnChildRemoved(ControlNode b)
        {
            base.OnChildRemoved(b);
            // When a removed child is an i.@is, the screen is toggled back on. Through SetToggled
            // this shows CanvasContent again and sets KeepActive.
            if (b is i.@is)
            {
                SetToggled(true);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            ChangeActiveSubstate(GuiReader.A(this, "StateDebugMenu"));
            // Every activation starts on the menu level, with content and functions hidden.
            CanvasMenu.IsVisible = true;
            CanvasContent.IsVisible = false;
            CanvasFunctions.IsVisible = false;

            menuButtons = new List<Button>(CanvasMenu.GetAllControlsByType<Button>());
            functionButtons = new List<Button>(CanvasFunctions.GetAllControlsByType<Button>());

            // All pooled buttons start hidden, and only buttons that get an entry become visible.
            // For example, a menu canvas with three buttons shows two after the two AddMenuItem
            // calls below.
            foreach (Button b in menuButtons)
            {
                b.IsVisible = false;
            }
            foreach (Button b in functionButtons)
            {
                b.IsVisible = false;
            }

            // Call order decides which layout button carries each entry.
            AddMenuItem("Console", OnConsoleClicked);
            AddMenuItem("Functions", OnFunctionsClicked);
            AddFunction("Delete Player Prefs", DeletePlayerPrefs);
        }

        /// <summary>
        /// CanvasContent visibility and KeepActive both follow the toggle state.
        /// </summary>
        public override void SetToggled(bool b = true)
        {
            base.SetToggled(b);
            CanvasContent.IsVisible = b;
            KeepActive = b;
        }

        /// <summary>
        /// Takes the first unused functions button, makes it visible, and passes it the caption and
        /// the callback. When the pool is empty, the call does nothing.
        /// </summary>
        public void AddFunction(string sCaption, System.Action<Button> fAction)
        {
            if (functionButtons.Count > 0)
            {
                Button b = functionButtons[0];
                b.IsVisible = true;
                b.A(sCaption);
                b.aQm = fAction;
                functionButtons.RemoveAt(0);
            }
        }

        private void OnConsoleClicked(Button b)
        {
            ShowConsole();
        }

        /// <summary>
        /// Opens the StartupStateBase as a child of this screen. It returns early when none is
        /// found or when it is already active, so repeated clicks add it only once.
        /// </summary>
        private void ShowConsole()
        {
            StartupStateBase fMenu = SceneState.aM<StartupStateBase>();
            if (fMenu == null)
            {
                return;
            }

            if (fMenu.IsActive())
            {
                return;
            }

            CanvasContent.IsVisible = false;
            AddChild(fMenu);
        }

        private void OnFunctionsClicked(Button b)
        {
            ShowFunctions();
        }

        /// <summary>
        /// Swaps the menu canvas for the functions canvas. HandleCornerTap swaps them back.
        /// </summary>
        private void ShowFunctions()
        {
            CanvasFunctions.IsVisible = true;
            CanvasMenu.IsVisible = false;
        }

        /// <summary>
        /// Corner taps step back one level at a time. First any child states are removed, then the
        /// functions list returns to the menu, and only after that does the base toggle behaviour
        /// run.
        /// </summary>
        public override void HandleCornerTap()
        {
            if (Children.Count > 0)
            {
                foreach (ControlNode item in Children)
                {
                    RemoveChild(item);
                }
            }
            else if (CanvasFunctions.IsVisible)
            {
                CanvasFunctions.IsVisible = false;
                CanvasMenu.IsVisible = true;
            }
            else
            {
                base.HandleCornerTap();
            }
        }

        public void AddMenuItem(string sCaption, System.Action<Button> fAction)
        {
            if (menuButtons.Count > 0)
            {
                Button b = menuButtons[0];
                b.IsVisible = true;
                b.A(sCaption);
                b.aQm = fAction;
                menuButtons.RemoveAt(0);
            }
        }

        /// <summary>
        /// Clears every key in Unity's PlayerPrefs. The button argument is unused and exists only
        /// to match the callback signature.
        /// </summary>
        private static void DeletePlayerPrefs(Button b)
        {
            UnityEngine.PlayerPrefs.DeleteAll();
        }
    }

    /// <summary>
    /// Error dialog with a single OK button. Subclasses can change the layout name through
    /// GetStateName and what OK does through OnCloseRequested.
    /// </summary>
    public class ErrorScreen : SceneState
    {
        public Button ButtonOk;
        public Canvas CanvasMenuBar;
        public Text Text;

        public override void OnDeactivate()
        {
            SceneState.aM<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        public override void OnActivate()
        {
            // Unlike ConfirmScreen, the setup here runs before base.OnActivate, not after it.
            KeepActive = true;
            ChangeActiveSubstate(GuiReader.A(this, GetStateName()));
            SceneState.aM<MenuBarManager>().ChangeToState(this);
            ButtonOk.aQm = OnOkClicked;
            base.OnActivate();
        }

        /// <summary>
        /// Sets the ref flag to true on every call, whatever value it came in with.
        /// </summary>
        public override void OnChildRemoved(ref bool b)
        {
            b = true;
        }

        protected virtual string GetStateName()
        {
            return "StateError";
        }

        protected virtual void OnCloseRequested()
        {
            RemoveSelf();
        }

        /// <summary>
        /// OK goes through the virtual OnCloseRequested, which by default removes the screen.
        /// </summary>
        private void OnOkClicked(Button b)
        {
            OnCloseRequested();
        }
    }

    /// <summary>
    /// Network command state that queues one gl command and copies that command's ajc field into
    /// Country.
    /// </summary>
    public class CountryLookup : NetworkCommandState
    {
        public string Country;
        /// <summary>
        /// Once this is set, the next activation removes the state at once instead of sending the
        /// command again.
        /// </summary>
        private bool failed;

        protected override void RunCommand(GhostData b)
        {
            // A response of any type other than gl is logged and marks the lookup as failed.
            gl g = b as gl;
            if (g == null)
            {
                Logger.A("expected CommandGetCountry, received " + b);
                failed = true;
                OnFailed();
                return;
            }

            Country = g.ajc;
            OnFailed();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            if (failed)
            {
                RemoveSelf();
                return;
            }

            // stepIndex is reset before the command is queued, so each activation starts the queue
            // from the beginning.
            stepIndex = 0;
            AddCommand(new gl());
            ProcessQueue();
        }

        /// <summary>
        /// Sets failed only when the base reports the command as stopped and not yet failed. The
        /// base handler always runs afterwards.
        /// </summary>
        protected override void OnFailed()
        {
            if (GetIsStopped() && !GetHasFailed())
            {
                Logger.a(GetType().Name + " failed, command error", null);
                failed = true;
            }
            base.OnFailed();
        }
    }

    /// <summary>
    /// Runs an in-app purchase through a platform-specific store. Progress and results are shown in
    /// the MultiMessageState dialog, and the screen reacts to store events until it finishes.
    /// </summary>
    public class PurchaseScreen : SceneState
    {
        /// <summary>
        /// Sets the dialog mode in UpdateMode and backs IsErrorState.
        /// </summary>
        protected PurchaseStep purchaseStep;
        /// <summary>
        /// Set in OnActivate. Purchase and RestorePurchases use it, so they need the screen to have
        /// been activated first.
        /// </summary>
        private IViewHost store;

        public bool IsErrorState()
        {
            return purchaseStep == PurchaseStep.Error;
        }

        public override void OnChildRemoved(ControlNode b)
        {
            base.OnChildRemoved(b);
            // Closing the message dialog ends the purchase screen as well.
            if (b is MultiMessageState)
            {
                RemoveSelf();
            }
        }

        public override void OnDeactivate()
        {
            SceneState.aM<MenuBarManager>().RequestStateChange(this);
            base.OnDeactivate();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            KeepActive = true;
            SceneState.aM<MenuBarManager>().ChangeToState(this);

            // An iOS player uses MobileInventory, the web player platform uses GameBehaviourBase,
            // and every other platform uses StandaloneInventory.
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                store = SceneState.aM<MobileInventory>();
            }
            else if (Logger.I() == MagicPlatform.WEBPLAYER)
            {
                store = SceneState.aM<GameBehaviourBase>();
            }
            else
            {
                store = SceneState.aM<StandaloneInventory>();
            }
        }

        public override void OnEvent(object a, ref bool b)
        {
            base.OnEvent(a, ref b);
            if (a is IViewHost.PurchaseResultEvent)
            {
                IViewHost.PurchaseResultEvent res = a as IViewHost.PurchaseResultEvent;
                // When res.A() is true, the aMj result goes to HandleResult. Otherwise the screen
                // finishes without a message.
                if (res.A())
                {
                    HandleResult(res.aMj);
                }
                else
                {
                    Finish();
                }
            }
            else if (a is IViewHost.InventoryChangedEvent)
            {
                IViewHost.InventoryChangedEvent p = a as IViewHost.InventoryChangedEvent;
                // Picks the ".Consumable" translation key when p.aMS.a() is true, and the plain
                // purchased key otherwise.
                string gi = p.aMS.a() ? "StateIab.Purchased.Consumable" : "StateIab.Purchased";
                string t = StringTable.Translate(gi);
                ShowStep(PurchaseStep.Purchased, t);
            }
            else if (a is IViewHost.ProductsReceivedEvent)
            {
                // A products-received event also ends the screen.
                Finish();
            }
        }

        public void RestorePurchases()
        {
            store.ah();
        }

        public void Purchase(string bn)
        {
            // The spinner dialog is shown before the store call, so it is already up while the
            // store handles the request.
            ShowStep(PurchaseStep.InProgress, StringTable.Translate("StateIab.InProgress"));
            store.j(bn);
        }

        protected void ShowStep(PurchaseStep to, string bn)
        {
            // purchaseStep must be set before UpdateMode reads it. The dialog is activated through
            // ak only if it is not already active.
            purchaseStep = to;
            MultiMessageState fW = SceneState.aM<MultiMessageState>();
            if (!fW.IsActive())
            {
                ak<MultiMessageState>();
            }
            UpdateMode();
            fW.SetText(bn);
        }

        private void UpdateMode()
        {
            MultiMessageState fW = SceneState.aM<MultiMessageState>();
            // Maps InProgress to Spinning, Error to WarningMode, and Purchased (the remaining
            // value) to OkCentered.
            fW.SetMode(purchaseStep == PurchaseStep.InProgress ? MultiMessageState.DialogMode.Spinning : purchaseStep == PurchaseStep.Error ? MultiMessageState.DialogMode.WarningMode : MultiMessageState.DialogMode.OkCentered);
        }

        public static string GetResultMessage(IViewHost.IabResult cV)
        {
            // Concatenating an enum uses its member name, so ERROR_CONSUME looks up
            // "StateIab.ERROR_CONSUME".
            return StringTable.Translate("StateIab." + cV);
        }

        private bool IsSilentError(IViewHost.IabResult cV)
        {
            // These three results close the screen without showing any message.
            return cV == IViewHost.IabResult.ERROR_ITEMS_ALREADY_RECEIVED || cV == IViewHost.IabResult.ERROR_INITIALIZING_FAILED || cV == IViewHost.IabResult.ERROR_CONSUME;
        }

        private void HandleResult(IViewHost.IabResult cV)
        {
            if (IsSilentError(cV))
            {
                RemoveSelf();
            }
            else
            {
                string bn = GetResultMessage(cV);
                ShowStep(PurchaseStep.Error, bn);
            }
        }

        /// <summary>
        /// Marks the step as Purchased before removing, so IsErrorState reports false afterwards.
        /// </summary>
        private void Finish()
        {
            purchaseStep = PurchaseStep.Purchased;
            RemoveSelf();
        }

        protected enum PurchaseStep
        {
            InProgress = 0,
            Error = 1,
            Purchased = 2,
        }
    }

    /// <summary>
    /// Registers with the push plugin using the configured PushMessageId and polls for the plugin's
    /// reply each tick. When the token or its validity has changed, it saves the config and sends
    /// the token to the server through NetworkTransferState. The screen removes itself when nothing
    /// changed, when the plugin reports an error, or when the transfer child is removed.
    /// </summary>
    public class PushMessageScreen : SceneState
    {
        private hK pushPlugin;

        public override void OnChildRemoved(ControlNode b)
        {
            base.OnChildRemoved(b);
            // The transfer state was opened by UpdateToken, so its removal means the server update
            // is over.
            Ads.NetworkTransferState transfer = b as Ads.NetworkTransferState;
            if (transfer != null)
            {
                RemoveSelf();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The explicit cast throws InvalidCastException if WS is not an XmlGameSettings.
            XmlGameSettings settings = (XmlGameSettings)SceneState.aM<AppSettings>().WS;
            pushPlugin = SceneState.aM<hK>();
            pushPlugin.K(settings.PushMessageId);
        }

        public override void Tick()
        {
            base.Tick();
            // axk is read as an action at index 0 and a value at index 1. It is set to null after
            // every handled message, including actions that do not match any case.
            if (pushPlugin != null && pushPlugin.ai())
            {
                string token, tokenValid;
                string action = pushPlugin.axk[0];
                switch (action)
                {
                    // "register" marks the token valid and "unregister" marks it invalid.
                    // "general" closes the screen only when its value is "error".
                    case "register":
                        token = pushPlugin.axk[1];
                        UpdateToken(token, true);
                        break;
                    case "unregister":
                        tokenValid = pushPlugin.axk[1];
                        UpdateToken(tokenValid, false);
                        break;
                    case "general":
                        if (pushPlugin.axk[1] == "error")
                        {
                            RemoveSelf();
                        }
                        break;
                }
                pushPlugin.axk = null;
            }
        }

        private void UpdateToken(string sPushMessageToken, bool bRet)
        {
            XmlUserConfig config = SceneState.aM<UserConfigStore>().aE();
            // An update is needed unless both the token and the valid flag already match. For
            // example, stored "abc"/true with a new register of "abc" closes the screen, while a
            // register of "xyz" sends an update.
            bool updateToken = !(config.PushMessageToken.Equals(sPushMessageToken) && config.PushMessageTokenValid == bRet);
            if (updateToken)
            {
                Logger.A(LogCat.PLUGINS, "StateInitPushMessage: token or tokenValid changed, updating token on server");
                config.PushMessageToken = sPushMessageToken;
                config.PushMessageTokenValid = bRet;
                SceneState.aM<UserConfigStore>().ae();
                // update the token on the server
                AppSettings got = SceneState.aM<AppSettings>();
                string gameId = got.edition.Id;
                // When the token is invalid, null is sent in its place. ak then opens the transfer
                // state, whose removal later closes this screen.
                SceneState.aM<Ads.NetworkTransferState>().AddCommand(new HU(this, gameId, config.Language, bRet ? sPushMessageToken : null));
                ak<Ads.NetworkTransferState>();
            }
            else
            {
                RemoveSelf();
            }
        }
    }

    /// <summary>
    /// Shows the license failure text with Cancel, or with Cancel and Retry, depending on
    /// RetryEnabled. It closes when a LicensePluginManager.jU event arrives.
    /// </summary>
    public class LicenseFeedbackScreen : SceneState
    {
        /// <summary>
        /// Read only in OnActivate, so it must be set before activation.
        /// </summary>
        public bool RetryEnabled;

        public Canvas CanvasCancel;
        public Canvas CanvasCancelRetry;
        public Canvas CanvasOk;

        public Text Text;

        public override void OnActivate()
        {
            base.OnActivate();
            KeepActive = true;
            // Reuses the "StateNetworkTransfer" layout instead of a layout of its own.
            ChangeActiveSubstate(GuiReader.A(this, "StateNetworkTransfer"));
            Text.A(StringTable.Translate("StateLicenseFeedback.Text"));
            ShowCanvas(RetryEnabled ? CanvasCancelRetry : CanvasCancel);
        }

        public override void OnEvent(object a, ref bool b)
        {
            base.OnEvent(a, ref b);
            if (a is LicensePluginManager.jU)
            {
                RemoveSelf();
            }
        }

        private void Quit()
        {
            Logger.M();
        }

        /// <summary>
        /// Switches to the in-progress text and a Cancel-only canvas, which removes the Retry
        /// button while the check runs. Then it calls LicensePluginManager.D(false).
        /// </summary>
        private void Retry()
        {
            Text.A(StringTable.Translate("StateLicenseFeedback.Inprogress.Text"));
            ShowCanvas(CanvasCancel);
            SceneState.aM<LicensePluginManager>().D(false);
        }

        /// <summary>
        /// Hides all three canvases, then shows the chosen one. Buttons are looked up by id inside
        /// that canvas only. A canvas without a given button skips that callback, and callbacks are
        /// assigned again on every switch.
        /// </summary>
        private void ShowCanvas(Canvas c)
        {
            CanvasOk.IsVisible = CanvasCancel.IsVisible = CanvasCancelRetry.IsVisible = false;
            c.IsVisible = true;
            Button b = c.GetControlById<Button>("ButtonOk");
            if (b != null)
            {
                b.aQm = OnOkClicked;
            }
            b = c.GetControlById<Button>("ButtonCancel");
            if (b != null)
            {
                b.aQm = OnCancelClicked;
            }
            b = c.GetControlById<Button>("ButtonRetry");
            if (b != null)
            {
                b.aQm = OnRetryClicked;
            }
        }

        /// <summary>
        /// OK and Cancel both lead to Quit.
        /// </summary>
        private void OnOkClicked(Button b)
        {
            Quit();
        }

        private void OnCancelClicked(Button b)
        {
            Quit();
        }

        private void OnRetryClicked(Button b)
        {
            Retry();
        }
    }

    /// <summary>
    /// Shows a loading title with animated dots and a progress bar, polling the root's loading
    /// phase every tick. When loading finishes it removes itself, or its parent when resuming. On a
    /// load error it returns to PreviousScreen or closes the GUI states.
    /// </summary>
    public class LoadingScreen : SceneState
    {
        /// <summary>
        /// When false, ShowLoading is not called directly in OnActivate.
        /// </summary>
        public bool ImmediateLoad;
        /// <summary>
        /// The screen to return to on a load error. It is used only when IsResuming is false.
        /// </summary>
        public SceneState PreviousScreen;
        /// <summary>
        /// OnActivate always sets this to true. At the FINISHED phase it decides whether the parent
        /// or this screen is removed.
        /// </summary>
        public bool IsResuming;
        public bool HideProgress;

        public Canvas CanvasCancelLoading;
        public Button ButtonCancelLoading;

        public Image ImageBackground;
        public Image ImageLoading;

        public Label LabelPercentage;
        public Label LabelTitel;

        /// <summary>
        /// Static, so the cached translations are shared by every instance. OnDeactivate clears
        /// them so they are translated again on the next use.
        /// </summary>
        private static string titleText;
        private static string preparingText;
        /// <summary>
        /// Set on a load error, after which Tick does nothing more.
        /// </summary>
        private bool finished;

        public bool IsFinished()
        {
            return finished;
        }

        public override void OnDeactivate()
        {
            // Resets caller-set options, so each use must set ImmediateLoad and PreviousScreen
            // again before activating.
            ImmediateLoad = false;
            PreviousScreen = null;
            AudioService.A();
            titleText = string.Empty;
            preparingText = string.Empty;
            base.OnDeactivate();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            SetRegistered(true);
            // Stays false until ShowLoading has applied the layout and sets it to true.
            KeepActive = false;
            IsResuming = true;
            finished = false;
            SetPropagatesDisable(true);

            if (ImmediateLoad)
            {
                ShowLoading();
            }
            else
            {
                // Otherwise ShowLoading is passed to AudioService.A together with 0.5 instead of
                // being called here.
                AudioService.A(ShowLoading, 0.5);
            }
        }

        public override void OnEvent(object a, ref bool b)
        {
            base.OnEvent(a, ref b);
            if (a is LoadErrors)
            {
                finished = true;
                // Goes back to PreviousScreen only when one is set and not resuming. Otherwise it
                // walks the root's children down to GuiDepth and closes the scene states it finds.
                if ((PreviousScreen != null) && !IsResuming)
                {
                    ChangeToState(PreviousScreen);
                }
                else
                {
                    ControlNode.GetRoot().ForEachChildUpToDepth(CloseChild, GameRoot.GuiDepth());
                }
            }
        }

        public override void OnChildRemoved(ref bool b)
        {
            b = true;
            // Loading is cancelled only when the cancel canvas and button are both visible and the
            // button is enabled.
            if (CanvasCancelLoading != null && CanvasCancelLoading.IsVisible && ButtonCancelLoading != null && ButtonCancelLoading.IsVisible && ButtonCancelLoading.IsEnabled())
            {
                CancelLoading();
            }
        }

        public override void Tick()
        {
            base.Tick();
            if (finished)
            {
                return;
            }

            if (!HideProgress)
            {
                LoadingPhase loadingPhase = ControlNode.GetRoot().GetLoadingPhase();
                // BUNDLES does nothing. POSTACTIONS shows the layout if it is not there yet.
                // FINISHED removes the parent when resuming, or this screen otherwise. Any other
                // phase calls Logger.j.
                switch (loadingPhase)
                {
                    case LoadingPhase.BUNDLES:
                        break;
                    case LoadingPhase.POSTACTIONS:
                        if (GetNextSibling() == null)
                        {
                            ShowLoading();
                            AudioService.A();
                        }
                        break;
                    case LoadingPhase.FINISHED:
                        if (IsResuming)
                        {
                            ((Core.ControlNode)this).GetParent().RemoveSelf();
                        }
                        else
                        {
                            RemoveSelf();
                        }
                        break;
                    default:
                        Logger.j();
                        break;
                }
            }

            // The layout exists as the next sibling once ShowLoading has run, so progress is drawn
            // only after that.
            if (GetNextSibling() != null)
            {
                UpdateProgress();
            }
        }

        protected virtual void OnLoadingRefresh()
        {
            UpdateProgress();
        }

        protected virtual void ShowLoading()
        {
            // This guard lets both the delayed call and the POSTACTIONS call reach ShowLoading
            // without applying the layout twice.
            if (!IsActive() || GetNextSibling() != null)
            {
                return;
            }

            ChangeActiveSubstate(GuiReader.A(this, "StateLoading"));
            if (GetNextSibling() != null)
            {
                ((Control)(object)GetNextSibling()).LayoutCompleted = OnLoadingRefresh;
                GetNextSibling().a();
            }

            ButtonCancelLoading.aQm = OnCancelClicked;
            SetPropagatesDisable(false);
            KeepActive = true;
            UpdateProgress();
        }

        private void OnCancelClicked(Button b)
        {
            CancelLoading();
        }

        private void CancelLoading()
        {
            ControlNode.GetRoot().RunFixedUpdate();
        }

        /// <summary>
        /// Walks the tree recursively. Both branches descend into the node's children up to
        /// GuiDepth, whether or not the node is a SceneState.
        /// </summary>
        private void CloseChild(ControlNode node)
        {
            SceneState state = node as SceneState;
            if (state != null)
            {
                if (!state.GetPreviousSibling())
                {
                    state.RemoveSelf();
                }
                node.ForEachChildUpToDepth(CloseChild, GameRoot.GuiDepth());
            }
            else
            {
                node.ForEachChildUpToDepth(CloseChild, GameRoot.GuiDepth());
            }
        }

        private void UpdateProgress()
        {
            // Both texts are translated lazily from the title label's id. The preparing text adds
            // ".Preparing" to that id.
            if (string.IsNullOrEmpty(titleText))
            {
                titleText = StringTable.Translate(LabelTitel.GetFullId());
            }
            if (string.IsNullOrEmpty(preparingText))
            {
                preparingText = StringTable.Translate(LabelTitel.GetFullId() + ".Preparing");
            }

            // Adds 0 to 3 trailing dots that cycle once per second. For example, a 7-character
            // title at a time of 6.7 s gets 6 % 4 = 2 dots and becomes 9 characters long.
            int dotCount = UnityEngine.Mathf.FloorToInt(UnityEngine.Time.time) % 4;
            string title = ControlNode.GetRoot().GetLoadingPhase() == LoadingPhase.POSTACTIONS ? preparingText : titleText;
            LabelTitel.A(title.PadRight(dotCount + title.Length, '.'));

            if (HideProgress)
            {
                ImageLoading.IsVisible = false;
                return;
            }

            int loaded, total, loadedFiles, totalFiles;
            SceneState.aM<ResourceLoader>().A(out loaded, out total, out loadedFiles, out totalFiles);
            // Amount progress is used only while total is positive and not yet reached, and never
            // on standalone. Otherwise the file ratio is used, or a full bar when there are no
            // files. For example, 250 of 1000 fills a quarter of the background width.
            bool showProgress = total > 0 && loaded < total && !(Logger.I() == MagicPlatform.STANDALONE);
            float progress = showProgress ? UnityEngine.Mathf.Clamp01((float)loaded / total) : totalFiles > 0 ? UnityEngine.Mathf.Clamp01((float)loadedFiles / totalFiles) : 1f;
            LabelPercentage.IsVisible = showProgress;
            // The cancel option appears only on mobile while amount progress is shown.
            CanvasCancelLoading.IsVisible = showProgress && Logger.I() == MagicPlatform.MOBILE;
            LabelPercentage.A(showProgress ? SplashScreenState.FormatProgress(loaded, total) : string.Empty);
            ImageLoading.SetWidth(ImageBackground.GetBounds().width * progress);
            // On mobile, the bar is hidden while the percentage label is shown. It is also hidden
            // whenever its width is zero.
            ImageLoading.IsVisible = (!showProgress || Logger.I() != MagicPlatform.MOBILE) && ImageLoading.GetBounds().width > 0f;
        }
    }

    /// <summary>
    /// Plain data holder that groups a canvas, a title text and an active control.
    /// </summary>
    public class ScreenParams
    {
        public Control Canvas;
        public string TitleText;
        public Control ActiveControl;
    }

    /// <summary>
    /// Each of the three holder classes wraps a single SceneState reference and has no behaviour of
    /// its own.
    /// </summary>
    public class ScreenHolderOne
    {
        public SceneState Screen;
    }

    public class ScreenHolderTwo
    {
        public SceneState Screen;
    }

    public class ScreenHolderThree
    {
        public SceneState Screen;
    }
}
