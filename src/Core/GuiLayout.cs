using System;
using Magic.Gui.Unity.Controls;
using Startup;

namespace Core
{
	/// <summary>
	/// The base of a state's GUI layout: what the states call on it forwards to Control.
	/// </summary>
	public abstract class GuiLayout
	{
		private Control Self
		{
			get { return (Control)this; }
		}

		/// <summary>
		/// Called after each layout pass of the root control
		/// </summary>
		public Action LayoutCompleted
		{
			get { return Self.LayoutCompleted; }
			set { Self.LayoutCompleted = value; }
		}

		/// <summary>
		/// The control's own visibility
		/// </summary>
		public bool aRf
		{
			get { return Self.IsVisible; }
			set { Self.IsVisible = value; }
		}

		public string GetName()
		{
			return Self.GetId();
		}

		public string i()
		{
			return Self.GetId();
		}

		public bool NeedsRelayout()
		{
			return Self.NeedsRelayout();
		}

		public void InvokeLayout()
		{
			Self.InvokeLayout();
		}

		public void Init()
		{
			Self.InvokeLayout();
		}

		public void Refresh()
		{
			Self.RefreshLayout();
		}

		/// <summary>
		/// Activates the controls once the state shows them
		/// </summary>
		public void a()
		{
			Self.ActivateRecursively();
		}

		public void Notify()
		{
			Self.ActivateRecursively();
		}

		/// <summary>
		/// Binds the controls to the state's public fields named like their ids
		/// </summary>
		public void A(SceneState state)
		{
			Self.AssignStateRecursive(state);
		}

		/// <summary>
		/// Passes an event to the controls
		/// </summary>
		public void A(object evt, ref bool handled)
		{
			Self.DispatchEvent(evt, ref handled);
		}

		/// <summary>
		/// Draws the layout (called from the state's GUI pass)
		/// </summary>
		public void B()
		{
			Self.Draw();
		}
	}
}
