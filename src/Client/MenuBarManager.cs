/*
 * Tracks the scene states that own a menu bar and decides which bar is shown, hiding the others
 * when a new state takes over. A bar is the "CanvasMenuBar" control inside the state's next
 * sibling, and each visibility change also raises a MenuBarVisibility event on that state.
 * OnActivate must run before any other method, because it creates the list of registered states.
 */
using System.Collections.Generic;
using System.Linq;
using App.States;
using Core;
using Startup;

namespace Client
{
    public class MenuBarManager : SceneState
    {
        private List<SceneState> registeredStates;

        public List<SceneState> RegisteredStates()
        {
            return registeredStates;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            registeredStates = new List<SceneState>();
        }

        public void HideAll()
        {
            Logger.Log(LogCat.STATE, "MenuBarManager hide all");
            foreach (SceneState current in registeredStates)
            {
                SetBarVisible(current, false);
            }
        }

        public void ChangeToState(SceneState l)
        {
            Logger.Log(LogCat.STATE, "MenuBarManager registering: " + l.name);
            // The new state is blocked if any registered state is reloading. It is also blocked if
            // it neither reloads nor stays active and either GetParent() yields true or a
            // registered state stays active. A blocked state leaves the current bars alone and has
            // its own bar hidden.
            bool flag = (!l.ShouldReload && !l.KeepActive && (l.GetParent() || registeredStates.Any(IsKeptActive))) || registeredStates.Any(IsReloading);
            bool flag2 = !flag;
            if (!flag)
            {
                HideAll();
            }
            else
            {
                Logger.Log(LogCat.STATE, "MenuBarManager state " + l.name + " is disabled by modal state");
            }

            // A state that is already registered keeps its place in the list.
            if (!registeredStates.Contains(l))
            {
                Logger.Log(LogCat.STATE, "MenuBarManager adding state: " + l.name);
                registeredStates.Add(l);
            }

            SetBarVisible(l, flag2);
        }

        /// <summary>
        /// Unregisters l and shows the bar of the most recently registered remaining state. l's own
        /// bar is not hidden here.
        /// </summary>
        public void RequestStateChange(SceneState l)
        {
            registeredStates.Remove(l);
            Logger.Log(LogCat.STATE, "MenuBarManager show last");
            if (registeredStates.Count > 0)
            {
                SetBarVisible(registeredStates[registeredStates.Count - 1], true);
            }
            else
            {
                Logger.Log(LogCat.STATE, "MenuBarManager no last state found");
            }
        }

        public void SetBarVisible(SceneState l, bool m)
        {
            Magic.Gui.Unity.Controls.Canvas menuBar;
            if (TryGetMenuBar(l, out menuBar))
            {
                Logger.Log(LogCat.STATE, "MenuBarManager show bar of state " + l.name + ": " + m);
                menuBar.IsVisible = m;
                l.RaiseEvent(new MenuBarVisibility
                {
                    Visible = m
                }, true, true);
                if (l is StateMenu)
                {
                    (l as StateMenu).SetHintCanvasesVisible(m);
                }
            }
        }

        /// <summary>
        /// False when the state is null, has no next sibling, or the sibling has no CanvasMenuBar.
        /// The sibling is cast to Control, so a sibling of another type throws.
        /// </summary>
        private bool TryGetMenuBar(SceneState l, out Magic.Gui.Unity.Controls.Canvas m)
        {
            if (l != null && l.GetNextSibling() != null)
            {
                m = ((Magic.Gui.Unity.Controls.Control)l.GetNextSibling()).GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasMenuBar");
                return m != null;
            }

            m = null;
            return false;
        }

        private static bool IsKeptActive(SceneState l)
        {
            return l.KeepActive;
        }

        private static bool IsReloading(SceneState l)
        {
            return l.ShouldReload;
        }

        public class MenuBarVisibility
        {
            public bool Visible;
        }
    }
}
