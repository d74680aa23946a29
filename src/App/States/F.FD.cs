using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Startup;
using App.Gameplay;
using Client;

namespace App.States {
    public class StateMenu : SceneState {
        /// <summary>
        /// the button which shows or hides the submenu;
        /// has to be a child of <see cref="CanvasMenuBar"/>
        /// </summary>
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Button ButtonToggleMenu;

        /// <summary>
        /// the container for the visible menu bar at all times;
        /// has to contain at least <see cref="ButtonToggleMenu"/>
        /// </summary>
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Canvas CanvasMenuBar;

        /// <summary>
        /// the container for all menu buttons, which are visible in the submenu
        /// depending on <see cref="ButtonToggleMenu"/>;
        /// should not be a child of <see cref="CanvasMenuBar"/>
        /// </summary>
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Canvas CanvasSubMenu;

        /// <summary>
        /// the container for all the ui hints, which will 'pop' below the control
        /// defined in one of the hints
        /// </summary>
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Canvas CanvasUiHint;

        /// <summary>
        /// the image which is switched from down to up when the submenu is shown or hidden;
        /// optional
        /// </summary>
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Image ImageUp;

        /// <summary>
        /// the container which holds the different main ui elements, can be null
        /// </summary>
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Canvas CanvasContent;

        /// <summary>
        /// the seen hint state
        /// </summary>
        Magic.Game.Common.User.UiHintPair _seenHint;

        /// <summary>
        /// Every hint level-value pair has a list of ui hints
        /// </summary>
        Dictionary<int, List<ScreenParams>> _UiHintLevels;

        /// <summary>
        /// if we are in a hint level, this holds a list of the hints of the current level, which are not
        /// already shown, or know by the user
        /// </summary>
        List<ScreenParams> _CurrentHintsUnknown;

        /// <summary>
        /// holds the MenuAnimator who 'creates' the submenu
        /// </summary>
        protected i.MenuAnimator ToggleAnimator;

        /// <summary>
        /// animators, have to be updated in <see cref="Tick"/>
        /// </summary>
        protected List<i.MenuAnimator> MenuAnimators;

        /// <summary>
        /// if set, no hints are created
        /// </summary>
        protected bool HintsSuppressed;

        /// <summary>
        /// state stack, Peek() returns the current state
        /// </summary>
        Stack<SceneState> _States = new Stack<SceneState> ();

        #region properties

        protected SceneState CurrentState()
        {
            // Returns null on an empty stack, meaning only the content is shown.
            return _States.Count > 0 ? _States.Peek() : null;
        }

        #endregion

        #region MonoBehaviour Functions

        /// <summary>
        /// Release references
        /// </summary>
        public override void OnDeactivate ()
        {
            // destroy hints
            if (_UiHintLevels != null)
            {
                _UiHintLevels.Clear ();
            }
            _UiHintLevels = null;

            // destroy animators
            MenuAnimators = null;

            // empty stack without uninitializing the states, they will be uninit on exit
            _States.Clear ();

            base.OnDeactivate ();
        }
        #endregion

        #region SceneState implementation
        public override void OnEvent (object sender, ref bool result)
        {
            // validate event on base class, keep the result
            base.OnEvent (sender, ref result);

            // update hint texts on language change
            if (sender is App2.Locale.LocaleTag && _UiHintLevels != null)
            {
                // Only hints that already have a cloned canvas are retranslated. Hints that were
                // never shown get their text when they are created.
                foreach (var key in _UiHintLevels.Keys)
                {
                    var uiHintList = _UiHintLevels [key];

                    foreach (var uiHint in uiHintList)
                    {
                        if (uiHint.Canvas != null)
                        {
                            // update translation
                            var textControl = uiHint.Canvas.GetControlById<Text> ("Text");
                            if (textControl != null)
                            {
                                textControl.A (App2.StringTable.Translate (uiHint.TitleText));
                            }
                        }
                    }
                }
            }
            // deactivate menu
            else if (sender is ScreenHolderOne)
            {
                // The menu is hidden first. The event counts as handled only while the menu bar is
                // still visible, which stops it propagating back here.
                OnOpened ();

                // query menu state, if it is still enabled, event will end up here anyway because event propagation.
                // To prevent it, flag event as handled
                if (CanvasMenuBar != null && CanvasMenuBar.IsVisible)
                {
                    result = true;
                }
            }
            // activate given state
            else if (sender is ScreenHolderThree)
            {
                ScreenHolderThree ev = sender as ScreenHolderThree;
                if (ev.Screen != null)
                {
                    // RequestStateChange replaces the top state, while ScreenHolderTwo below
                    // stacks on top of it.
                    RequestStateChange (ev.Screen);
                    result = true;
                }
            }
            // activate given state on top of the current one
            else if (sender is ScreenHolderTwo)
            {
                ScreenHolderTwo ev = sender as ScreenHolderTwo;
                if (ev.Screen != null)
                {
                    ChangeToState (ev.Screen);
                    result = true;
                }
            }
        }

        public override void OnChildRemoved (ref bool result)
        {
            // deactivate menu
            OnOpened ();

            // query menu state, if it is still enabled, event will end up here anyway because event propagation.
            // To prevent it, flag event as handled
            if (CanvasMenuBar != null && CanvasMenuBar.IsVisible)
            {
                result = true;
            }
        }

        public override void Tick ()
        {
            // update all animators
            if (MenuAnimators != null)
            {
                foreach (var animator in MenuAnimators)
                {
                    if (animator != null)
                    {
                        animator.Update (false);
                    }
                }
            }

            base.Tick ();
        }
        #endregion

        #region public API
        /// <summary>
        /// Registers a menu button.
        /// Creates a MenuAnimator for the button and the canvas.
        /// </summary>
        /// <param name="button">button to add</param>
        /// <param name="canvas">canvas shown or hidden by the button</param>
        /// <param name="imgUp">toggle image, can be null</param>
        public i.MenuAnimator AddToggleAnimator (
            Magic.Gui.Unity.Controls.Button button,
            Magic.Gui.Unity.Controls.Canvas canvas,
            Magic.Gui.Unity.Controls.Control imgUp = null,
            System.Action preShowAction = null,
            Action<float> animationProgress = null)
        {
            // Returns null without registering anything. SetupMenu stores that null in
            // ToggleAnimator.
            if (button == null || canvas == null)
            {
                global::Core.Logger.A ("StateMenuBar: can't add menuanimator, button or canvas is null");
                return null;
            }
                
            if (MenuAnimators == null)
            {
                MenuAnimators = new List<i.MenuAnimator> ();
            }

            var newAnimator = new i.MenuAnimator (button, canvas, imgUp, preShowAction, animationProgress);
            MenuAnimators.Add (newAnimator);

            return newAnimator;
        }

        #endregion

        #region Virtual Functions

        protected virtual void ChangeToState (SceneState fs)
        {
            if (_States.Count > 0)
            {
                SceneState current = _States.Peek ();
                // Pushing the same instance twice in a row is ignored.
                if (current == fs)
                {
                    return;
                }
                // A covered state that is still active is removed from the parent, but it stays on
                // the stack beneath the new one. GoBack can then re-insert it through
                // ActivateCurrentState.
                if (current.IsActive ())
                {
                    ((Core.ControlNode)this).GetParent().RemoveChild (current);
                }
            }

            // Unlike RequestStateChange, nothing is popped, so states stack up on top of one
            // another.
            _States.Push (fs);
            ActivateCurrentState ();
        }

        /// <summary>
        /// progress of the submenu animation
        /// </summary>
        protected virtual void OnAnimationProgress (float percent)
        {
        }

        /// <summary>
        /// Important call to trigger hints
        /// </summary>
        protected void OnToggleMenuPressed ()
        {
            // check for hints
            DismissHintFor (this.ButtonToggleMenu);
        }

        /// <summary>
        /// eventually deactivate current state and activate given state
        /// </summary>
        protected virtual void RequestStateChange (SceneState fs)
        {
            // doing nothing or just refresh
            if (_States.Count > 0 && fs == _States.Peek ())
            {
                return;
            }
            
            // The current top is popped (and removed if active) before the new one is pushed, so
            // the stack depth stays the same. On an empty stack the new state becomes the first
            // entry.
            PopState ();
            _States.Push (fs);
            ActivateCurrentState ();
        }

        /// <summary>
        /// eventually deactivate all states and activate given state
        /// </summary>
        protected virtual void ReplaceState (SceneState fs)
        {
            // doing nothing or just refresh
            if (_States.Count > 0 && fs == _States.Peek ())
            {
                return;
            }
            
            // All states are ended before the new one becomes the only entry.
            PopAllStates ();
            _States.Push (fs);
            ActivateCurrentState ();
        }

        /// <summary>
        /// called when the menu is 'hidden' out of sight
        /// </summary>
        protected virtual void OnOpened ()
        {
        }

        /// <summary>
        /// marks all hints of the current level as seen
        /// </summary>
        protected virtual void DismissAllHints ()
        {
            if (_CurrentHintsUnknown == null)
            {
                return;
            }

            // MarkHintSeen removes the hint it is given, so always taking index 0 shrinks the list
            // on every pass until the loop ends. Completing the last hint also advances the level
            // and saves the settings.
            while (_CurrentHintsUnknown.Count > 0)
            {
                MarkHintSeen (_CurrentHintsUnknown [0]);
            }
        }

        /// <summary>
        /// marks the ui hint identified by a control as seen, calls <see cref="MarkHintSeen(ScreenParams)"/>
        /// </summary>
        protected virtual void DismissHintFor (Magic.Gui.Unity.Controls.Control target)
        {
            // Without a current hint list there is nothing to dismiss. FindHint would otherwise
            // dereference the null list.
            if (_CurrentHintsUnknown == null)
            {
                return;
            }

            MarkHintSeen (this.FindHint (target));
        }

        /// <summary>
        /// find the hint for the given control if defined
        /// </summary>
        protected ScreenParams FindHint (Magic.Gui.Unity.Controls.Control gc)
        {
            // Both sides are cast to object, so the comparison is by reference and bypasses any
            // overloaded == on the control types. Returns null when no unseen hint targets the
            // control, and MarkHintSeen ignores null.
            return _CurrentHintsUnknown.Find (q => (object) q.ActiveControl == (object) gc);
        }

        /// <summary>
        /// Animator for submenu access by index
        /// </summary>
        protected i.MenuAnimator GetAnimator (int animatorId)
        {
            // MenuAnimators must already exist, which means AddToggleAnimator has run at least
            // once. Out-of-range ids return null.
            if (animatorId >= 0 && animatorId < MenuAnimators.Count)
            {
                return MenuAnimators [animatorId];
            }

            return null;
        }
        #endregion

        #region private/protected API
        /// <summary>
        /// By default, setup <see cref="ButtonToggleMenu"/> and <see cref="CanvasSubMenu"/>
        /// as toggle
        /// </summary>
        protected virtual void SetupMenu ()
        {
            // setup menu animator
            if (ButtonToggleMenu != null && CanvasSubMenu != null)
            {
                ToggleAnimator = AddToggleAnimator (
                    ButtonToggleMenu,
                    CanvasSubMenu,
                    this.ImageUp,
                    OnToggleMenuPressed,
                    OnAnimationProgress);
            }
                
            // refresh after screen auto-size has been calculated (in)-directly
            // so hints are aligned correctly
            ((Magic.Gui.Unity.Controls.Control)(object) GetNextSibling ()).LayoutCompleted = RefreshHints;

            // don't show hint levels initially, on e.g. language change
            if (CanvasUiHint != null)
            {
                // The hint canvas is only a template for clones and stays hidden itself.
                CanvasUiHint.IsVisible = false;
            }
        }

        /// <summary>
        /// called every time screen size changes
        /// </summary>
        protected virtual void RefreshHints ()
        {
            // submenus
            if (MenuAnimators != null)
            {
                foreach (i.MenuAnimator animator in MenuAnimators)
                {
                    // Passing true forces the animators to re-lay out for the new screen size,
                    // while Tick passes false.
                    animator.Update (true);
                }
            }
            
            // ui hints
            if (!HintsSuppressed && _UiHintLevels == null)
            {
                // Hint levels are built once, on the first layout completion. A later RefreshHints
                // only repositions them. With HintsSuppressed set, no hints are ever read or
                // created.
                this.InitializeHints (); // create hint levels
            }
            PlaceHints (); // push current visible hints
        }

        /// <summary>
        /// executes a function, eventually popping the current state before
        /// </summary>
        protected virtual void InvokeAfterPop (System.Action func, bool hideMenu = true)
        {
            if (hideMenu)
            {
                // With hideMenu true, the current state is popped before func runs, so func sees
                // the previous state on top.
                GoBack ();
            }
            func.Invoke ();
        }

        /// <summary>
        /// pop off all states and end the running ones
        /// </summary>
        void PopAllStates ()
        {
            // The count is read once. Each pass pops exactly one state, so the loop empties the
            // stack.
            for (int i = _States.Count - 1; i >= 0; i--)
            {
                SceneState current = _States.Pop ();
                if (current.IsActive ())
                {
                    ((Core.ControlNode)this).GetParent().RemoveChild (current);
                }
            }
        }

        /// <summary>
        /// Pop the current state, returning a bool if it's a success
        /// </summary>
        bool PopState ()
        {
            if (_States.Count == 0)
            {
                return false;
            }
            
            // exit current state
            SceneState exit = _States.Pop ();
            
            // only if still running, stop it
            if (exit.IsActive ())
            {
                ((Core.ControlNode)this).GetParent().RemoveChild (exit);
            }

            // show content again
            if (_States.Count == 0 && CanvasContent != null)
            {
                CanvasContent.IsVisible = true;
            }

            return true;
        }

        /// <summary>
        /// pop the current state from buttons direct or via signal
        /// </summary>
        protected virtual bool GoBack ()
        {
            // only update state stack, if state was poped
            if (!PopState ())
            {
                return false;
            }

            // update to previous state
            if (_States.Count > 0)
            {
                ActivateCurrentState ();
            }
            else
            {
                // show ui hints again
                SetHintCanvasesVisible (true);
            }

            return true;
        }

        /// <summary>
        /// shows or hides the canvas of a hint
        /// </summary>
        protected virtual void SetHintVisible (ScreenParams hint, bool show)
        {
            if (hint != null && hint.Canvas != null)
            {
                hint.Canvas.IsVisible = show;
            }
        }

        /// <summary>
        /// Show or hide all ui hints of the current level
        /// </summary>
        public void SetHintCanvasesVisible (bool show)
        {
            if (_CurrentHintsUnknown == null)
            {
                return;
            }
            
            // don't show while there is an active state
            if (show && _States.Count > 0 && _States.Peek () != null)
            {
                return;
            }
            
            foreach (var hint in _CurrentHintsUnknown)
            {
                if (hint.Canvas != null)
                {
                    SetHintVisible (hint, show);
                }
            }
        }

        /// <summary>
        /// Change content and menu bar states, on change from/to submenus
        /// </summary>
        void ActivateCurrentState ()
        {
            // show content
            if (_States.Count == 0)
            {
                if (CanvasContent != null)
                {
                    CanvasContent.IsVisible = true;
                }
                return;
            }

            // else enter current state
            SceneState current = _States.Peek ();
            // A state is inserted only if it is not already running. This is what lets GoBack
            // restore a previous state that was removed when it was covered.
            if (((Core.ControlNode)this).GetParent() != null && current != null && !current.IsActive ())
            {
                // only if new state
                ((Core.ControlNode)this).GetParent().InsertChildBefore (current, this);

                // hide hints while a state is shown
                this.SetHintCanvasesVisible (
                    false);
                
                // don't show content in background
                if (CanvasContent != null)
                {
                    CanvasContent.IsVisible = false;
                }
            }
        }

        /// <summary>update a hint after it has been seen, important call point, method does not respond if
        /// hint is null
        /// </summary>
        void MarkHintSeen (ScreenParams hintToClose)
        {
            // SEEN, change state
            if (hintToClose != null)
            {
                this.SetHintVisible (hintToClose, false);
                _CurrentHintsUnknown.Remove (hintToClose);

                // add to "seen" hints
                if (!_seenHint.SeenHints.Contains (hintToClose.TitleText))
                {
                    _seenHint.SeenHints.Add (hintToClose.TitleText);
                }

                // if level done, switch level
                if (_CurrentHintsUnknown.Count == 0)
                {

                    // update value in cfg
                    _seenHint.Level++;

                    // forget currently seen hints
                    _seenHint.SeenHints.Clear ();

                    // save cfg
                    SceneState.TickGuarded<UserConfigStore> ().SaveConfig ();
                }
            }
        }

        /// <summary>Initialize <see cref="_UiHintLevels"/> and <see cref="_CurrentHintsUnknown"/>
        /// </summary>
        void InitializeHints ()
        {
            // create dictionary with all levels and the hints of the different levels
            ReadHintLevels ();
            
            // Ui Hint canvas is referenced in editor
            if (CanvasUiHint == null || _UiHintLevels.Count == 0)
            {
                return;
            }

            // get user config with hint levels
            Magic.Game.Common.User.XmlUserConfig cfg = SceneState.TickGuarded<UserConfigStore> ().GetConfig ();

            // try to get the current hint id, if not exists, create it
            _seenHint = cfg.UiHints.Find (IsOwnHintPair);
            // The config keeps one hint pair per state, matched by this state's name. A new pair
            // starts at level 1 and is saved with the next SaveConfig.
            if (_seenHint == null)
            {
                _seenHint = new Magic.Game.Common.User.UiHintPair ();
                _seenHint.Level = 1;
                _seenHint.State = this.name;
                cfg.UiHints.Add (_seenHint);
            }

            // find current hints, filter all hints by level,
            // maybe remove seen hints
            _CurrentHintsUnknown = new List<ScreenParams> ();
            // TryGetValue always assigns its out argument. When the stored level has no entry (for
            // example after the last level is done), _CurrentHintsUnknown becomes null, and every
            // hint method then returns early. When the level exists, the list is the same instance
            // stored in _UiHintLevels, so removing seen hints from it also shrinks that level's
            // entry.
            if (_UiHintLevels.TryGetValue (_seenHint.Level, out _CurrentHintsUnknown))
            {

                foreach (var hint in _CurrentHintsUnknown)
                {
                    // entities wont show if owner control is hidden
                    if (hint.ActiveControl == null
                        || !hint.ActiveControl.IsVisible || !hint.ActiveControl.IsEnabled ())
                    {
                        continue;
                    }

                    // A hint already seen in this level gets no canvas either, but it also stays
                    // in the list, so it counts toward the level until it is marked again.
                    var seenHint = this._seenHint.SeenHints.Find (q => q.Equals (hint.TitleText));
                    if (!string.IsNullOrEmpty (seenHint))
                    {
                        continue;
                    }

                    // create clone of canvas
                    Magic.Gui.Unity.Controls.Control clone = CanvasUiHint.Clone (true);

                    CanvasUiHint.GetParent ().AddChild (clone);
                    // The clone id derives from the target id, e.g. "ButtonShop" becomes
                    // "ButtonShopUiHint".
                    clone.SetId (hint.ActiveControl.GetId () + "UiHint");

                    // update text control
                    var textControl = clone.GetControlById<Text> ("Text");
                    textControl.A (App2.StringTable.Translate (hint.TitleText));

                    // update hint
                    hint.Canvas = clone;

                    // initially show ui hint
                    SetHintVisible (hint, true);
                }
            }
        }

        /// <summary>Read all language entries and parse strings into hints
        /// </summary>
        void ReadHintLevels ()
        {
            _UiHintLevels = new Dictionary<int, List<ScreenParams>> ();
            string prefix = string.Empty;
            if (CanvasMenuBar != null)
            {
                // Only keys starting with the root control id of the menu bar belong to this
                // state. Without a menu bar the prefix is empty and the pattern matches any root.
                prefix = CanvasMenuBar.GetRootControl ().GetId ();
            }
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> hints = App2.StringTable
                .FindByKeyPattern ("^" + prefix + ".UiHintLevel.\\d+.\\w+");
            
            foreach (var item in hints)
            {
                // Keys look like "<prefix>.UiHintLevel.<n>.<controlId>". For example,
                // "Menu.UiHintLevel.2.ButtonShop" splits into 4 parts: part 2 is the level (2) and
                // part 3 is the id of the control the hint points at. Keys that split into any
                // other number of parts are ignored.
                string[] splitString = item.Key.Split ('.');
                if (splitString.Length == 4)
                {
                    string level = splitString [3];
                    // The pattern requires digits in this position, so a 4-part key parses here.
                    int key = int.Parse (splitString [2]);
                    
                    // parse value from string
                    List<ScreenParams> hints2;
                    if (!_UiHintLevels.TryGetValue (key, out hints2))
                    {
                        hints2 = new List<ScreenParams> ();
                        _UiHintLevels.Add (key, hints2);
                    }
                    
                    // a new hit for given level
                    ScreenParams newHint = new ScreenParams ();
                    // The full string-table key is both the text to translate and the identity
                    // stored in the seen-hints list. Renaming a key makes an already seen hint
                    // appear again.
                    newHint.TitleText = item.Key;
                    // Hint targets are looked up in the next sibling control, the same one whose
                    // LayoutCompleted triggers RefreshHints. A hint whose target is missing is
                    // still added, but InitializeHints skips it, so it never gets a canvas.
                    newHint.ActiveControl = ((Magic.Gui.Unity.Controls.Control)(object) GetNextSibling ())
                        .GetControlById<Magic.Gui.Unity.Controls.Control> (level);
                    newHint.Canvas = null;

                    if (newHint.ActiveControl == null)
                    {
                        global::Core.Logger.b ("Target " + level + " for hint not found in this state", (UnityEngine.Object) null);
                    }
                    
                    // add to list
                    hints2.Add (newHint);
                }
            }

            // check for errors
            if (_UiHintLevels.Count > 0 && CanvasUiHint == null)
            {
                global::Core.Logger.b ("State " + this + " has hints defined but the Canvas is missing", (UnityEngine.Object) null);
            }
        }

        /// <summary>
        /// Place the hints of the current level
        /// </summary>
        void PlaceHints ()
        {
            if (_CurrentHintsUnknown == null)
            {
                return;
            }
            foreach (var item in _CurrentHintsUnknown)
            {
                Magic.Gui.Unity.Controls.Control currentHintClone = item.Canvas;

                // also don't show if user interface control is invisible
                if (currentHintClone == null || !currentHintClone.IsVisible
                    || item.ActiveControl == null || !item.ActiveControl.IsVisible)
                {
                    continue;
                }

                // modify small arrow sprite to be attached with the origin control
                var imageArrow = currentHintClone.GetControlById<Magic.Gui.Unity.Controls.Image> ("ImageArrow");
                var targetControl = item.ActiveControl;

                // default is to show it right
                // overflow right ?? show left
                float x = targetControl.GetBounds ().x + targetControl.GetBounds ().width;
                float finalArrowX = x;
                if (x + currentHintClone.GetBounds ().width > App2.GameRoot.TargetWidth ())
                {
                    x = targetControl.GetBounds ().x - currentHintClone.GetBounds ().width;
                    imageArrow.SetRotation (-90f, true);
                    finalArrowX = x + currentHintClone.GetBounds ().width - imageArrow.GetBounds ().width;
                }
                
                // place clone near active submenu control
                currentHintClone.SetX (x);
                // The hint sits directly above the target, with its bottom edge at the target's
                // top.
                currentHintClone.SetY (targetControl.GetBounds ().y - currentHintClone.GetBounds ().height);
                imageArrow.SetX (finalArrowX);
                // The arrow is placed along the bottom edge of the hint clone, using the hint's y
                // after SetY above.
                imageArrow.SetY (currentHintClone.GetBounds ().y + currentHintClone.GetBounds ().height - imageArrow.GetBounds ().height);
            }
        }

        /// <summary>
        /// returns true, if pair.state equals this state
        /// </summary>
        bool IsOwnHintPair (Magic.Game.Common.User.UiHintPair pair)
        {
            return pair.State == this.name;
        }
        #endregion
    }

    public class MessageState : SceneState
    {
        // local members
        public Magic.Gui.Unity.Controls.Button ButtonOk;
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Canvas CanvasMenuBar;
        public Magic.Gui.Unity.Controls.Text Text;

        #region MonoBehaviour Functions

        /// <summary>
        /// Release references
        /// </summary>
        public override void OnDeactivate ()
        {
            SceneState.TickGuarded<MenuBarManager> ().RequestStateChange (this);
            
            base.OnDeactivate ();
        }

        #endregion
        
        #region SceneState implementation
        
        public override void OnActivate ()
        {
            KeepActive = true;

            // create gui
            this.ChangeActiveSubstate (Magic.Gui.Unity.Reader.GuiReader.A (this, LayoutName ()));

            SceneState.TickGuarded<MenuBarManager> ().ChangeToState (this);
            // The Ok button only exists after ChangeActiveSubstate has built the layout, so it is
            // wired after that call.
            ButtonOk.aQm = OnOkPressed;
            
            base.OnActivate ();
        }
        
        public override void OnChildRemoved (ref bool result)
        {
            // steal keystroke and do nothing
            result = true;
        }
        #endregion

        protected virtual void OnRetryRequested ()
        {
            // remove state from stack on pressed ok
            RemoveSelf ();
        }

        protected virtual string LayoutName ()
        {
            return "StateMessage";
        }
        
        void OnOkPressed (Magic.Gui.Unity.Controls.Button button)
        {
            OnRetryRequested ();
        }

    }

    /// <summary>
    /// Class for standard message, to ask user questions
    /// </summary>
    public class MultiMessageState : SceneState
    {
        #region gui controls
        
        public Magic.Gui.Unity.Controls.Button ButtonBack;
        public Magic.Gui.Unity.Controls.Button ButtonCancel;
        public Magic.Gui.Unity.Controls.Button ButtonCancelRight;
        public Magic.Gui.Unity.Controls.Button ButtonOk;
        public Magic.Gui.Unity.Controls.Button ButtonRetry;
        public Magic.Gui.Unity.Controls.Image ImageSpinner;
        public Magic.Gui.Unity.Controls.Image ImageWarning;
        public Magic.Gui.Unity.Controls.Text TextCenter;
        public Magic.Gui.Unity.Controls.Text TextRight;
        
        #endregion
        
        #region flags
        
        /// <summary>
        /// Flags button visibility
        /// </summary>
        [Flags]
        public enum ButtonFlags : uint
        {
            Cancel = (1 << 0),      // 1
            Ok = (1 << 1),          // 2
            Retry = (1 << 2),       // 4
            Back = (1 << 4),        // 16
            CancelRight = (1 << 5), // 32
        }

        /// <summary>
        /// Flags image visibility
        /// </summary>
        [Flags]
        public enum ImageFlags : uint
        {
            Warning = (1 << 0), // 1
            Spinner = (1 << 1), // 2
        }

        [Flags]
        public enum TextFlags : uint
        {
            Center = (1 << 0), // 1
            Right = (1 << 1), // 2
            Extra = (1 << 2), //4
        }

        /// <summary>
        /// State which can be set to configure the look
        /// </summary>
        public enum DialogMode
        {
            CancelCentered,
            Spinning,
            WarningMode,
            OkCentered,
            
            /// <summary>
            /// Do not configure the dialog
            /// </summary>
            None,
        }
        #endregion
        
        #region public fields
        
        /// <summary>
        /// Holds the id of the pressed button
        /// </summary>
        public string LastPressed;
        
        /// <summary>
        /// true, if the dialog was closed with the ok button
        /// </summary>
        bool _transforming;
        
        /// <summary>
        /// current message type, set new via property
        /// </summary>
        DialogMode _msgType;

        
        #endregion

        #region properties

        /// <summary>
        /// Returns true, if the dialog was closed with the ok button
        /// </summary>
        public bool IsReady ()
        {
            return _transforming;
        }

        void SetReady (bool value)
        {
            _transforming = value;
        }

        public DialogMode Mode2 ()
        {
            return _msgType;
        }

        public void SetMode (DialogMode value)
        {
            _msgType = value;

            // configure fields
            ApplyMode ();
        }

        #endregion

        #region MonoBehaviour Functions

        /// <summary>
        /// Release references
        /// </summary>
        public override void OnDeactivate ()
        {
            // release sprite updater
            _worker = null;
            
            SceneState.TickGuarded<MenuBarManager> ().RequestStateChange (this);
            
            base.OnDeactivate ();
        }

        #endregion

        #region SceneState implementation

        public override void OnActivate ()
        {
            KeepActive = true;
            // Cleared on every activation, so a stale id from an earlier run cannot be read before
            // a button is pressed.
            LastPressed = string.Empty;

            // create gui
            this.ChangeActiveSubstate (Magic.Gui.Unity.Reader.GuiReader.A (this, LayoutName ()));

            SceneState.TickGuarded<MenuBarManager> ().ChangeToState (this);

            // register
            ButtonOk.aQm = OnOkPressed;
            ButtonCancel.aQm = OnCancelPressed;
            ButtonBack.aQm = OnBackPressed;
            ButtonRetry.aQm = OnRetryPressed;
            ButtonCancelRight.aQm = OnCancelRightPressed;

            // init spinner worker before setting message type
            _worker = new i.SpinnerAnimator(this.ImageSpinner);

            // default look
            SetMode (DialogMode.OkCentered);

            base.OnActivate ();
        }

        public override void OnChildRemoved (ref bool result)
        {
            // steal event and do nothing
            result = true;
        }
        
        public override void Tick ()
        {
            base.Tick ();

            // update spinning animator
            if (_worker != null)
            {
                _worker.Update ();
            }
        }

        #endregion

        #region virtual

        protected virtual string LayoutName ()
        {
            return "StateMultiMessage";
        }

        #endregion

        #region functions

        /// <summary>
        /// Which buttons will be visible
        /// </summary>
        /// <param name="p"></param>
        public void SetButtonVisibility (ButtonFlags p)
        {
            // Each control is visible when its bit is set. For example, Ok|Cancel = 3 shows
            // exactly those two buttons.
            ButtonOk.IsVisible = !((p & ButtonFlags.Ok) == 0);
            ButtonCancel.IsVisible = !((p & ButtonFlags.Cancel) == 0);
            ButtonRetry.IsVisible = !((p & ButtonFlags.Retry) == 0);
            ButtonBack.IsVisible = !((p & ButtonFlags.Back) == 0);
            ButtonCancelRight.IsVisible = !((p & ButtonFlags.CancelRight) == 0);
        }

        /// <summary>
        /// Which images will be visible
        /// </summary>
        public void SetImageVisibility (ImageFlags images)
        {
            ImageWarning.IsVisible = !((images & ImageFlags.Warning) == 0);
            ImageSpinner.IsVisible = !((images & ImageFlags.Spinner) == 0);
        }

        public void SetTextVisibility (TextFlags text)
        {
            TextCenter.IsVisible = !((text & TextFlags.Center) == 0);
            TextRight.IsVisible = !((text & TextFlags.Right) == 0);
        }
        
        /// <summary>
        /// Inner message text
        /// </summary>
        public void SetText (string message)
        {
            // Both text controls get the same message, and the mode decides which one is visible.
            TextCenter.A (message);
            TextRight.A (message);
        }

        #endregion
        
        #region internal
        
        /// <summary>
        /// Updates spinner
        /// </summary>
        i.SpinnerAnimator _worker;

        /// <summary>
        /// Remember the pressed button and close the dialog
        /// </summary>
        void OnButtonPressed (Magic.Gui.Unity.Controls.Button button)
        {
            // Only the Ok button sets ready. Every other button clears it, so IsReady reflects
            // just the last press.
            SetReady (button == ButtonOk);
            LastPressed = button.GetId ();
            // The id is stored before RemoveSelf, so callers can read LastPressed after the dialog
            // closes.
            RemoveSelf ();
        }
        
        /// <summary>
        /// Configure controls for the current mode
        /// </summary>
        void ApplyMode ()
        {
            // hide animation
            if (_worker != null)
            {
                _worker.a ();
            }

            // compute new state and enabled buttons
            if (_msgType != DialogMode.None)
            {
                // Text goes to the center for OkCentered and CancelCentered, and to the right for
                // Spinning and WarningMode. Ok shows in every mode except Spinning, and Cancel
                // only in Spinning and CancelCentered.
                TextCenter.IsVisible = _msgType == DialogMode.OkCentered || _msgType == DialogMode.CancelCentered;
                TextRight.IsVisible = !TextCenter.IsVisible;

                ButtonOk.IsVisible = !(_msgType == DialogMode.Spinning);
                ButtonCancel.IsVisible = _msgType == DialogMode.Spinning || _msgType == DialogMode.CancelCentered;

                // no buttons
                ButtonRetry.IsVisible = ButtonBack.IsVisible = ButtonCancelRight.IsVisible = false;

                ImageWarning.IsVisible = _msgType == DialogMode.WarningMode;

                // restart animation
                if (_msgType == DialogMode.Spinning && _worker != null)
                {
                    _worker.Start ();
                }
            }
        }

        void OnOkPressed (Magic.Gui.Unity.Controls.Button button)
        {
            OnButtonPressed (button);
        }
        
        void OnCancelPressed (Magic.Gui.Unity.Controls.Button button)
        {
            OnButtonPressed (button);
        }
        
        void OnBackPressed (Magic.Gui.Unity.Controls.Button button)
        {
            OnButtonPressed (button);
        }

        void OnRetryPressed (Magic.Gui.Unity.Controls.Button button)
        {
            OnButtonPressed (button);
        }

        void OnCancelRightPressed (Magic.Gui.Unity.Controls.Button button)
        {
            OnButtonPressed (button);
        }
        
        #endregion

    }

    public class NetworkTransferState : SceneState
    {
        // local members
        
        /// <summary>
        /// Button containers
        /// </summary>
        public Magic.Gui.Unity.Controls.Canvas CanvasCancel;
        public Magic.Gui.Unity.Controls.Canvas CanvasCancelRetry;
        public Magic.Gui.Unity.Controls.Canvas CanvasOk;
        
        #region gui controls
        
        /// <summary>
        /// Icons
        /// </summary>
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Image ImageSpinner;
        [Core.Platform(new MagicPlatform[]{})]
        public Magic.Gui.Unity.Controls.Image ImageWarning;
        
        /// <summary>
        /// Text label
        /// </summary>
        public Magic.Gui.Unity.Controls.Text Text;
        
        #endregion

        #region public fields
       
        /// <summary>
        /// Callbacks for the button press
        /// </summary>
        public Action CancelAction;
        public Action OkAction;
        public Action RetryAction;
        
        /// <summary>
        /// Updates spinner
        /// </summary>
        private i.SpinnerAnimator _worker;
        
        #endregion

        #region MonoBehaviour Functions

        /// <summary>
        /// Release references
        /// </summary>
        public override void OnDeactivate ()
        {
            SceneState.TickGuarded<MenuBarManager> ().RequestStateChange (this);
            
            base.OnDeactivate ();
        }

        #endregion

        #region SceneState implementation

        public override void OnActivate ()
        {
            // This state calls base.OnActivate before building its GUI, while the message states
            // call it last.
            base.OnActivate ();

            KeepActive = true;
            ShouldReload = true;

            // create gui
            this.ChangeActiveSubstate (Magic.Gui.Unity.Reader.GuiReader.A (this, "StateNetworkTransfer"));

            SceneState.TickGuarded<MenuBarManager> ().ChangeToState (this);

            // init spinner worker
            _worker = new i.SpinnerAnimator (this.ImageSpinner);
            // The spinner starts immediately. ShowCanvas only toggles the image's visibility and
            // never stops the worker.
            _worker.Start ();
        }

        public override void Tick ()
        {
            base.Tick ();

            // update spinning animator
            if (_worker != null)
            {
                _worker.Update ();
            }
        }

        #endregion

        #region Public API

        public void SetText (string message)
        {
            Text.A (message);
        }

        public void ShowCancel (bool spinner, bool cancel, bool warning)
        {
            ShowCanvas (CanvasCancel, spinner, cancel, warning);
        }

        public void ShowCancelRetry (bool spinner, bool cancel, bool warning)
        {
            ShowCanvas (CanvasCancelRetry, spinner, cancel, warning);
        }

        public void ShowOk (bool spinner, bool cancel, bool warning)
        {
            ShowCanvas (CanvasOk, spinner, cancel, warning);
        }
        #endregion

        #region local functions

        void ShowCanvas (Magic.Gui.Unity.Controls.Canvas canvasParent, bool spinner, bool cancel, bool warning)
        {
            // hide all, show active
            CanvasOk.IsVisible = CanvasCancel.IsVisible = CanvasCancelRetry.IsVisible = false;
            canvasParent.IsVisible = true;

            // visible buttons
            Magic.Gui.Unity.Controls.Button button = canvasParent.GetControlById<Magic.Gui.Unity.Controls.Button> ("ButtonOk");
            if (button != null)
            {
                // Handlers are re-assigned on every call. The same method is assigned each time,
                // so repeated calls keep one handler per button.
                button.aQm = OnOkPressed;
            }

            button = canvasParent.GetControlById<Magic.Gui.Unity.Controls.Button> ("ButtonCancel");
            if (button != null)
            {
                // Only the Cancel button's visibility follows the argument. Ok and Retry are shown
                // whenever their container is.
                button.IsVisible = cancel;
                button.aQm = OnCancelPressed;
            }

            button = canvasParent.GetControlById<Magic.Gui.Unity.Controls.Button> ("ButtonRetry");
            if (button != null)
            {
                button.aQm = OnRetryPressed;
            }

            // visible images
            if (ImageWarning != null)
            {
                ImageWarning.IsVisible = warning;
            }

            if (ImageSpinner != null)
            {
                ImageSpinner.IsVisible = spinner;
            }
        }
        
        #endregion
        
        #region gui button event
        void OnOkPressed (Magic.Gui.Unity.Controls.Button button)
        {
            // OkAction, CancelAction and RetryAction must be set before the matching button can be
            // pressed, because they are invoked without a null check.
            OkAction ();
        }
        
        void OnCancelPressed (Magic.Gui.Unity.Controls.Button button)
        {
            CancelAction ();
        }
        
        void OnRetryPressed (Magic.Gui.Unity.Controls.Button button)
        {
            RetryAction ();
        }
        #endregion
    }
}
