using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using App2;
using Core;
using Magic.Gui.Unity.Reader;
using Startup;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public abstract class Control : GuiLayout
	{
		#region member
		public object UserData;
		public bool HeightIsPercent;
		public bool IsOccluded;
		public Action LayoutCompleted;
		public bool LayoutDirty;
		public List<string> LoadConditions;
		public bool NameCheckEnabled;
		public bool OverlapCheckEnabled;
		public Vector2 PivotOffset;
		public string TooltipText;
		public bool WidthIsPercent;
		public Color TintColor = Color.white;
		public bool IsVisible = true;

		/// <summary>
		/// Cursor or navigation focus is on this Control
		/// </summary>
		protected bool IsFocused;

		/// <summary>
		/// defines the position of a Control
		/// </summary>
		protected Rect Bounds;

		/// <summary>
		/// The List of Child Control
		/// </summary>
		protected List<Control> Children = new List<Control>();
		protected int LastDrawFrame = -1;
		protected bool IsFirstLayout = true;

		private static List<Control> sm_feelers = new List<Control>();
		private static int sm_lastFrameUpdate = -1;
		private static Control mf_mouseOver;
		private static Control mf_tooltip;
		private static GUIStyle mf_background;
		private static GUIStyle mf_labelStyle;

		private Nullable<float> mf_x;
		private Nullable<float> mf_y;
		private Nullable<float> mf_right;
		private Nullable<float> mf_bottom;
		private Nullable<float> mf_width;
		private Nullable<float> mf_height;
		private Nullable<float> mf_horizontalCenter;
		private Nullable<float> mf_verticalCenter;
		private string mf_name;
		private int mf_hashName;
		private bool m_enabled = true;
		private bool mf_control_feel_navigation;
		private float mf_scale;
		private float mf_rotation;
		private bool mf_center_rotation;
		private Nullable<Matrix4x4> mf_matrix;
		private SceneState mf_state;
		private Control mf_parent;
		private Rect mf_windowRect;
		private string mf_lastTooltip;
		private float tooltip_appendtTime;
		private Vector2 mf_lastUpdateSize;
		private float mf_lastFrameScale;
		private Vector3 mf_lastMousePosition;

		#region constructors
		/// <summary>
		/// Constructor for Controls
		/// </summary>
		/// <param name="_state">
		/// State the Control belongs to <see cref="SceneState"/>
		/// </param>
		/// <param name="_node">
		/// XmlNode containing current Control <see cref="XmlNode"/>
		/// </param>
		protected Control(SceneState _state, XmlNode _node)
		{
			if (_node == null)
			{
				Logger.Assert(false, "XmlNode is null");
				return;
			}

			SetState(_state);

			float f_value;

			string stringId;
			GuiReader.ReadValue(_node, "id", out stringId, string.Empty);
			SetId(stringId);

			// "left" and "top" are fallbacks, read only when "x" and "y" are absent.
			GuiReader.ReadValue(_node, "x", out mf_x, null);
			if (mf_x == null)
			{
				GuiReader.ReadValue(_node, "left", out mf_x, null);
			}

			GuiReader.ReadValue(_node, "y", out mf_y, null);
			if (mf_y == null)
			{
				GuiReader.ReadValue(_node, "top", out mf_y, null);
			}

			GuiReader.ReadValue(_node, "width", out mf_width, out WidthIsPercent, null);
			GuiReader.ReadValue(_node, "height", out mf_height, out HeightIsPercent, null);
			
			GuiReader.ReadValue(_node, "right", out mf_right, null);
			GuiReader.ReadValue(_node, "bottom", out mf_bottom, null);

			GuiReader.ReadValue(_node, "horizontalCenter", out mf_horizontalCenter, null);
			GuiReader.ReadValue(_node, "verticalCenter", out mf_verticalCenter, null);

			GuiReader.ReadValue(_node, "enabled", out m_enabled, true);
			GuiReader.ReadValue(_node, "visible", out IsVisible, true);

			GuiReader.ReadValue(_node, "scale", out mf_scale, 0f);
			GuiReader.ReadValue(_node, "rotation", out f_value, 0f);
			GuiReader.ReadValue(_node, "nameCheck", out NameCheckEnabled, true);
			GuiReader.ReadValue(_node, "overlapCheck", out OverlapCheckEnabled, true);
			GuiReader.ReadValue(_node, "navigation", out mf_control_feel_navigation, true);

			string check;

			GuiReader.ReadValue(_node, "loadCondition", out check, string.Empty);

			if (!string.IsNullOrEmpty(check))
			{
				LoadConditions = check.Split(',').ToList<string>();
			}

			// Adding 3600 before the modulo keeps rotations down to -3600 degrees in the 0..360
			// range. For example, -90 becomes 270.
			SetRotationInternal((f_value + 3600) % 360);
		}

		/// <summary>
		/// Constructor for Controls
		/// </summary>
		/// <param name="_source">
		/// Control used as reference for creating a new Control <see cref="Control"/>
		/// </param>
		protected Control(Control _source)
		{
			// The copy is shallow except for GUIStyle fields, which are duplicated so that a clone
			// can restyle itself independently. The children list is replaced afterwards, so a
			// clone starts with no children.
			foreach (System.Reflection.FieldInfo itrFields in Logger.GetFields(GetType()))
			{
				object obj = itrFields.GetValue(_source);

				if (obj != null && obj is GUIStyle)
				{
					itrFields.SetValue(this, new GUIStyle((GUIStyle)obj));
				}
				else
				{
					itrFields.SetValue(this, itrFields.GetValue(_source));
				}
			}

			Children = new List<Control>();
		}
		#endregion
		#endregion

		#region attributes
		public Nullable<float> GetBottomValue()
		{
			return mf_bottom;
		}

		/// <summary>
		/// Each anchor setter keeps at most two of the three values on its axis. The value already
		/// set with the highest priority is kept with the new one, and the third is cleared.
		/// </summary>
		public void SetBottomValue(Nullable<float> value)
		{
			mf_bottom = value;
			if (mf_bottom != null)
			{
				if (mf_height != null)
				{
					mf_verticalCenter = null;
					mf_y = null;
				}
				else if (mf_y != null)
				{
					mf_verticalCenter = null;
					mf_height = null;
				}
				else if (mf_verticalCenter != null)
				{
					mf_height = null;
					mf_y = null;
				}
			}
		}

		public List<Control> GetChildren()
		{
			return Children;
		}

		/// <summary>
		/// If enabled, the control can be clicked or otherwise used.
		/// Inherited from the parent control
		/// </summary>
		public bool IsEnabled()
		{
			// Enabled state is inherited: any disabled ancestor disables this control.
			return (m_enabled && (GetParent() != null ? GetParent().IsEnabled() : true));
		}

		public void SetEnabledSelf(bool value)
		{
			m_enabled = value;
		}

		/// <summary>
		/// full name of component
		/// </summary>
		public string GetFullId()
		{
			return GetRootControl().mf_name + "." + mf_name;
		}

		public Nullable<float> GetHeightValue()
		{
			return mf_height;
		}

		public void SetHeightValue(Nullable<float> value)
		{
			mf_height = value;
			if (mf_height != null)
			{
				if (mf_y != null)
				{
					mf_bottom = null;
					mf_verticalCenter = null;
				}
				else if (mf_verticalCenter != null)
				{
					mf_bottom = null;
					mf_y = null;
				}
				else if (mf_bottom != null)
				{
					mf_y = null;
					mf_verticalCenter = null;
				}
			}
		}

		public Nullable<float> GetHorizontalCenterValue()
		{
			return mf_horizontalCenter;
		}

		public void SetHorizontalCenterValue(Nullable<float> value)
		{
			mf_horizontalCenter = value;
			if (mf_horizontalCenter != null)
			{
				if (mf_width != null)
				{
					mf_right = null;
					mf_x = null;
				}
				else if (mf_x != null)
				{
					mf_right = null;
					mf_width = null;
				}
				else if (mf_right != null)
				{
					mf_width = null;
					mf_x = null;
				}
			}
		}

		public string GetId()
		{
			return mf_name;
		}

		public void SetId(string value)
		{
			mf_name = value;
			// The id hash is cached for lookups. Matching by hash means two different ids with
			// equal hashes would be treated as the same control.
			mf_hashName = mf_name.GetHashCode();
		}

		public bool GetIsFocused()
		{
			return IsFocused;
		}

		/// <summary>
		/// Focus is exclusive: gaining focus unfocuses the previous holder and makes this control
		/// the static mouseOver. Losing focus only clears the flag.
		/// </summary>
		public void SetFocused(bool value)
		{
			if (IsFocused != value)
			{
				IsFocused = value;

				if (IsFocused)
				{ 
					if (mf_mouseOver != null && mf_mouseOver != this)
					{
						mf_mouseOver.Unfocus();
					}

					Focus();
				}
			}
		}

		public Nullable<float> GetLeftValue()
		{
			return mf_x;
		}

		public void SetLeftValue(Nullable<float> value)
		{
			mf_x = value;
			if (mf_x != null)
			{
				if (mf_width != null)
				{
					mf_right = null;
					mf_horizontalCenter = null;
				}
				else if (mf_horizontalCenter != null)
				{
					mf_right = null;
					mf_width = null;
				}
				else if (mf_right != null)
				{
					mf_width = null;
					mf_horizontalCenter = null;
				}
			}
		}

		/// <summary>
		/// true if control is accessible by navigation
		/// </summary>
		public bool GetNavigationEnabled()
		{
			return mf_control_feel_navigation;
		}

		/// <summary>
		/// The Parent Control
		/// </summary>
		public Control GetParent()
		{
			return mf_parent;
		}

		private void SetParent(Control _parent)
		{
			mf_parent = _parent;
		}

		public Rect GetBounds()
		{
			return Bounds;
		}

		public Nullable<float> GetRightValue()
		{
			return mf_right;
		}

		public void SetRightValue(Nullable<float> value)
		{
			mf_right = value;
			if (mf_right != null)
			{
				if (mf_width != null)
				{
					mf_horizontalCenter = null;
					mf_x = null;
				}
				else if (mf_x != null)
				{
					mf_horizontalCenter = null;
					mf_width = null;
				}
				else if (mf_horizontalCenter != null)
				{
					mf_width = null;
					mf_x = null;
				}
			}
		}

		public Control GetRootControl()
		{
			return GetParent() == null ? this : GetParent().GetRootControl();
		}

		public float GetRotation()
		{
			return mf_rotation;
		}

		private void SetRotationInternal(float value)
		{
			mf_rotation = value;
		}

		public Rect GetScreenBounds()
		{
			return mf_windowRect;
		}

		private void SetScreenBounds(Rect value)
		{
			mf_windowRect = value;
		}

		public SceneState GetState()
		{
			return mf_state;
		}

		public void SetState(SceneState value)
		{
			if (mf_state == null || mf_state == value)
			{
				mf_state = value;
			}
			else
			{
				Logger.Log("Control.SetState: state already set");
			}
		}

		public Nullable<float> GetTopValue()
		{
			return mf_y;
		}

		public void SetTopValue(Nullable<float> value)
		{
			mf_y = value;
			if (mf_y != null)
			{
				if (mf_height != null)
				{
					mf_bottom = null;
					mf_verticalCenter = null;
				}
				else if (mf_verticalCenter != null)
				{
					mf_bottom = null;
					mf_height = null;
				}
				else if (mf_bottom != null)
				{
					mf_height = null;
					mf_verticalCenter = null;
				}
			}
		}

		public Nullable<float> GetVerticalCenterValue()
		{
			return mf_verticalCenter;
		}

		public void SetVerticalCenterValue(Nullable<float> value)
		{
			mf_verticalCenter = value;
			if (mf_verticalCenter != null)
			{
				if (mf_height != null)
				{
					mf_bottom = null;
					mf_y = null;
				}
				else if (mf_y != null)
				{
					mf_bottom = null;
					mf_height = null;
				}
				else if (mf_bottom != null)
				{
					mf_height = null;
					mf_y = null;
				}
			}
		}

		/// <summary>
		/// Visible only if this control and all its parents are visible
		/// </summary>
		public bool IsVisibleInHierarchy()
		{
			bool visible = IsVisible;
			if (GetParent() != null)
			{
				visible &= GetParent().IsVisibleInHierarchy();
			}
			return visible;
		}

		public Nullable<float> GetWidthValue()
		{
			return mf_width;
		}

		public void SetWidthValue(Nullable<float> value)
		{
			mf_width = value;
			if (mf_width != null)
			{
				if (mf_x != null)
				{
					mf_right = null;
					mf_horizontalCenter = null;
				}
				else if (mf_horizontalCenter != null)
				{
					mf_right = null;
					mf_x = null;
				}
				else if (mf_right != null)
				{
					mf_x = null;
					mf_horizontalCenter = null;
				}
			}
		}

		protected virtual bool IsDrawable()
		{
			return true;
		}
		#endregion

		#region methods
		/// <summary>
		/// Assigns this control to the field of the state named like its id.
		/// this is a recursive function, it goes through all child controls
		/// </summary>
		/// <param name="state">
		/// Current State<see cref="SceneState"/>
		/// </param>
		public void AssignStateRecursive(SceneState state)
		{
			if (GetState() != state)
			{
				Logger.LogError(GetState() + " != " + state, null);
			}

			// Root controls and unnamed controls are never assigned. A second control with the
			// same field name is logged and not assigned, so the first one wins.
			if (!string.IsNullOrEmpty(mf_name) && GetParent() != null)
			{
				System.Reflection.FieldInfo childId = GetState().GetType().GetField(mf_name);

				if (childId != null)
				{
					if (childId.GetValue(GetState()) != null)
					{
						Logger.LogError(LogCat.GUI, GetState().GetType().Name + ": " + mf_name + " specified multiple times!", null);
					}
					else
					{
						childId.SetValue(GetState(), this);
					}
				}
			}

			foreach (Control itrChild in Children)
			{
				itrChild.AssignStateRecursive(state);
			}
		}

		public string ToIdString()
		{
			return GetId();
		}

		/// <summary>
		/// Draws the Control and all its children.
		/// </summary>
		public virtual void Draw()
		{
			UpdateOcclusion();

			if (!IsVisible || Logger.IsRelease())
			{
				return;
			}

			UpdateMouseOver();

			if (LayoutDirty || NeedsRelayout())
			{
				Logger.LogDebug(LogCat.GUI, string.Format("Relayout to {0}x{1}", GameRoot.TargetWidth(), ScreenManager.ResetSubstate()), null);

				// The flag is copied to the root before InvokeLayout, which otherwise returns
				// early when the screen size has not changed.
				GetRootControl().LayoutDirty = LayoutDirty;

				GetRootControl().InvokeLayout();
			}

			if (!mf_matrix.HasValue)
			{
				UpdateMatrix();
			}

			if (mf_matrix.HasValue)
			{
				GUI.matrix = mf_matrix.Value;
			}

			// check if control is enabled
			GUI.enabled = (!GetState().GetParent() && IsEnabled());
			
			Color backupColor = GUI.color;
			GUI.color = TintColor;
			DrawBackground();
			GUI.color = backupColor;
			GUI.enabled = true;

			foreach (Control itrChild in Children)
			{
				itrChild.Draw();
			}

			// Only the control that is the state's next sibling draws the tooltip, so it is drawn
			// once per state, after all of its children.
			if (ReferenceEquals(this, GetState().GetNextSibling()))
			{
				UpdateTooltip();
			}

			LastDrawFrame = Time.frameCount;

			OnDrawn();
		}

		/// <summary>
		/// recursive function to emit events
		/// </summary>
		/// <param name="i_event">
		/// Event <see cref="object"/>
		/// </param>
		public void DispatchEvent(object i_event, ref bool io_handled)
		{
			OnEvent(i_event, ref io_handled);

			if (io_handled)
			{
				return;
			}

			foreach (Control itrChild in Children)
			{
				itrChild.DispatchEvent(i_event, ref io_handled);

				if (io_handled)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Lays out the Control tree (After this step is finished, Control is drawn).
		/// </summary>
		public void InvokeLayout()
		{
			if (GetParent() != null)
			{
				Logger.LogError("InvokeLayout should only be called on Root control", null);

				GetRootControl().InvokeLayout();
				return;
			}

			if (!LayoutDirty && !NeedsRelayout())
			{
				return;
			}

			InvalidateMatrix();

			// On the very first layout, a root with an explicit width and height is laid out once
			// at that authored size. Its screen bounds are captured then, and the scale factors of
			// later layouts are relative to them. After that it is laid out at the real target
			// size.
			if (IsFirstLayout)
			{
				if (GetWidthValue().HasValue)
				{
					if (GetHeightValue().HasValue)
					{
						PlaceAt((int)GetWidthValue().Value, (int)GetHeightValue().Value, false);
					}
				}
			}

			PlaceAt(GameRoot.TargetWidth(), ScreenManager.ResetSubstate(), false);

			if (LayoutCompleted != null)
			{
				LayoutCompleted();
			}
		}

		public override string ToString()
		{
			return GetType().Name + ":" +
				(mf_name != string.Empty ? " id " + mf_name : string.Empty) +
				(GetLeftValue().HasValue ? " left " + GetLeftValue() : string.Empty) +
				(GetRightValue().HasValue ? " right " + GetRightValue() : string.Empty) +
				(GetTopValue().HasValue ? " top " + GetTopValue() : string.Empty) +
				(GetBottomValue().HasValue ? " bottom " + GetBottomValue() : string.Empty) +
				(GetHorizontalCenterValue().HasValue ? " hCenter " + GetHorizontalCenterValue() : string.Empty) +
				(GetVerticalCenterValue().HasValue ? " vCenter " + GetVerticalCenterValue() : string.Empty) +
				(GetWidthValue().HasValue ? " width " + GetWidthValue() + (WidthIsPercent ? "%" : string.Empty) : string.Empty) +
				(GetHeightValue().HasValue ? " height " + GetHeightValue() + (HeightIsPercent ? "%" : string.Empty) : string.Empty) +
				" enabled " + IsEnabled().ToString().ToLower() +
				" visible " + IsVisible.ToString().ToLower() +
				" scale " + mf_scale;
		}

		/// <summary>
		/// adds a Control as a child to this Control ( where this Control is being used as a parent )
		/// <see cref="Children"/>
		/// </summary>
		/// <param name="child">
		/// Child<see cref="Control"/>
		/// </param>
		public virtual void AddChild(Control child)
		{
			if (child == null)
			{
				return;
			}

			child.NameCheckEnabled = NameCheckEnabled;

			// check if specified id has the same prefix as the class of the control which is specified by the id 
			if (NameCheckEnabled && !string.IsNullOrEmpty(child.mf_name)
				&& !child.mf_name.StartsWith(child.GetType().Name))
			{
				Logger.LogWarning(
					string.Format("Control with ill named id '{0}' found (type of control is '{1}')",
						child.mf_name, child.GetType().Name), null);
			}

			// A child that already has a parent is rejected and is not moved.
			if (child.GetParent() != null)
			{
				Logger.LogError("new child already has a parent. child: " + child.mf_name + " parent: " +
					child.GetParent().mf_name + " new parent: " + mf_name, null);

				return;
			}

			Children.Add(child);
			child.OnAddedToParent(this);
		}

		/// <summary>
		/// Move Control's position by a unit on the horizontal axis
		/// </summary>
		/// <param name="io_dx">
		/// Change Control's horizontal position by this much
		/// </param>
		public virtual void MoveHorizontally(float io_dx)
		{
			if (io_dx == 0)
			{
				return;
			}

			// Moving shifts the whole subtree by the same delta. Only rotated controls rebuild
			// their matrix here.
			Bounds.x += io_dx;

			if (GetRotation() != 0)
			{
				UpdateMatrix();
			}

			foreach (Control itrChild in GetChildren())
			{
				itrChild.MoveHorizontally(io_dx);
			}
		}

		/// <summary>
		/// Move Control's position by a unit on the vertical Axis
		/// </summary>
		/// <param name="io_dy">
		/// Change Control's vertical position by this much
		/// </param>
		public virtual void MoveVertically(float io_dy)
		{
			if (io_dy == 0)
			{
				return;
			}

			Bounds.y += io_dy;

			if (GetRotation() != 0)
			{
				UpdateMatrix();
			}

			foreach (Control itrChild in GetChildren())
			{
				itrChild.MoveVertically(io_dy);
			}
		}

		/// <summary>
		/// Distance between two controls in one of the 4 arrow key directions.
		/// </summary>
		/// <param name="fromControl">
		/// The control to find from.
		/// </param>
		/// <param name="toControl">
		/// The control to find to.
		/// </param>
		/// <param name="key">
		/// The direction of the search up/down/left/right.
		/// </param>
		/// <returns>
		/// The distance between the two controls, float.MaxValue if the target is not in the given direction,
		/// 0 if one of the controls is null
		/// </returns>
		protected float GetDistanceInDirection(Control fromControl, Control toControl, KeyCode key)
		{
			// With a missing control the result is 0. That beats every candidate, so the first
			// valid feeler wins.
			if (fromControl == null || toControl == null)
			{
				return 0f;
			}

			float distance = float.MaxValue;

			float unitX = ScreenManager.ScreenWidth();
			float unitY = ScreenManager.ResetSubstate();

			// Deltas are measured from top-left corners and normalized by the screen size. Up and
			// down use the squared Euclidean distance. Left and right weight the vertical offset
			// by 10, so controls on the same row are strongly preferred.
			float deltaX = toControl.GetBounds().x / unitX - fromControl.GetBounds().x / unitX;
			float deltaY = toControl.GetBounds().y / unitY - fromControl.GetBounds().y / unitY;

			float offset = 10f; // arbitrary

			switch (key)
			{
			case KeyCode.UpArrow:
			{
				if (deltaY < 0f)
				{
					distance = deltaX * deltaX + deltaY * deltaY;
				}

				break;
			}
			case KeyCode.DownArrow:
			{
				if (deltaY > 0f)
				{
					distance = deltaX * deltaX + deltaY * deltaY;
				}
				break;
			}
			case KeyCode.LeftArrow:
			{
				if (deltaX < 0f)
				{
					distance = -deltaX + (Mathf.Abs(deltaY) * offset);
				}

				break;
			}
			case KeyCode.RightArrow:
			{
				if (deltaX > 0f)
				{
					distance = deltaX + (Mathf.Abs(deltaY) * offset);
				}

				break;
			}
			}
			return distance;
		}

		/// <summary>
		/// Is this control reachable by navigation?
		/// </summary>
		public bool IsNavigable()
		{
			return IsInteractive() && GetNavigationEnabled();
		}

		/// <summary>
		/// does some rules if members are set or not, to avoid wrong xml settings
		/// </summary>
		protected virtual void ResolveConflictingAttributes()
		{
			// Precedence on the horizontal axis is left over horizontalCenter over right. Width is
			// dropped only when both left and right are set.
			if (mf_x != null && mf_horizontalCenter != null)
			{
				Logger.LogDebug(LogCat.GUI, "ignoring attribute 'horizontalCenter' as 'left' is set for '" + mf_name + "'", null);
				mf_horizontalCenter = null;
			}

			if (mf_horizontalCenter != null && mf_right != null)
			{
				Logger.LogDebug(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' is set for '" + mf_name + "'", null);
				mf_right = null;
			}

			if (mf_width != null && mf_x != null && mf_right != null)
			{
				Logger.LogDebug(LogCat.GUI, "ignoring attribute 'width' as 'left and 'right' are set for '" + mf_name + "'", null);
				mf_width = null;
			}

			if (mf_right != null)
			{
				if (mf_x != null && mf_width != null)
				{
					Logger.LogDebug(LogCat.GUI, "ignoring attribute 'right' as 'left' and 'width' are set for '" + mf_name + "'", null);
					mf_right = null;
				}

				if (mf_horizontalCenter != null && mf_width != null)
				{
					Logger.LogDebug(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' and 'width' are set for '" + mf_name + "'", null);
					mf_right = null;
				}
			}
			
			// Only on the first layout, a missing left or top defaults to 0 unless width is set
			// together with right or a center. This way every axis has an anchor before
			// ComputeBounds runs.
			if (IsFirstLayout)
			{
				if (!mf_x.HasValue)
				{
					if (!mf_width.HasValue || (!mf_right.HasValue && !mf_horizontalCenter.HasValue))
					{
						mf_x = 0f;
					}
				}

				if (!mf_y.HasValue)
				{
					if (!mf_height.HasValue || (!mf_bottom.HasValue && !mf_verticalCenter.HasValue))
					{
						mf_y = 0f;
					}
				}
			}
		}

		/// <summary>
		/// Clamp rectangle, so it is inside the current screen when it is out of bounds
		/// </summary>
		/// <param name="_in">
		/// The Rectangle<see cref="Rect"/>
		/// </param>
		/// <returns>
		/// The Rectangle<see cref="Rect"/>
		/// </returns>
		protected static Rect ClampToScreen(Rect _in)
		{
			// When the rect overflows both right and bottom, x is placed left of the mouse
			// position instead of at the screen edge.
			bool xValid = _in.x + _in.width > ScreenManager.ScreenWidth();
			bool yValid = _in.y + _in.height > ScreenManager.ResetSubstate();
			
			if (xValid && yValid)
			{
				_in.x = GameRoot.MousePosition().x - _in.width;
				_in.y = ScreenManager.ResetSubstate() - _in.height;
			}
			else if (xValid)
			{
				_in.x = ScreenManager.ScreenWidth() - _in.width;
			}
			else if (yValid)
			{
				_in.y = ScreenManager.ResetSubstate() - _in.height;
			}

			return _in;
		}

		/// <summary>
		/// creates an exact copy of this control 
		/// </summary>
		/// <param name="cloneChildren">
		/// bool to deep or shallow copy all it's child controls
		/// </param>
		/// <returns>
		/// returns a Clone of this control
		/// </returns>
		public Control Clone(bool cloneChildren)
		{
			// Every concrete subclass needs a public or reachable constructor that takes a single
			// Control. Otherwise the clone is null and this returns null.
			Control clone = Activator.CreateInstance(GetType(), new object[] { this }) as Control;
			if (clone != null)
			{
				// The copied parent reference is cleared, so that AddChild accepts the clone under
				// a new parent.
				clone.SetParent(null);
				clone.TooltipText = TooltipText;
			}

			if (cloneChildren && clone != null)
			{
				foreach (Control child in Children)
				{
					clone.AddChild(child.Clone(true));
				}
			}

			return clone;
		}

		/// <summary>
		/// removes this control from his current parents child list
		/// </summary>
		public void RemoveFromParent()
		{
			if (GetParent() != null)
			{
				// The parent's list is changed and the parent reference is cleared, so AddChild
				// accepts this control under a new parent.
				GetParent().GetChildren().Remove(this);
				SetParent(null);
			}
		}

		/// <summary>
		/// Shows the current GUI tooltip between 0.5 and 3 seconds after it appeared
		/// </summary>
		protected void UpdateTooltip()
		{
			// Tooltip timing runs only on Repaint. A new tooltip text restarts the clock. The
			// tooltip shows from 0.5 s to 3 s after the text first appeared, and then stays hidden
			// until the text changes.
			if (Event.current.type == EventType.Repaint)
			{	
				if (!string.IsNullOrEmpty(GUI.tooltip))
				{
					if (mf_lastTooltip != GUI.tooltip)
					{
						mf_lastTooltip = GUI.tooltip;
						tooltip_appendtTime = Logger.GetTime();
					}
					float timeSinceShow = Logger.GetTime() - tooltip_appendtTime;
					
					if (timeSinceShow >= 0.5f && timeSinceShow <= 3f)
					{
						DrawTooltip(GUI.tooltip);
					}
				}
				else if (!string.IsNullOrEmpty(mf_lastTooltip))
				{
					mf_lastTooltip = null;
				}
			}
		}

		/// <summary>
		/// Grows the Control's bounds by the given changes and passes them on to the parents
		/// </summary>
		/// <param name="io_changedSinceLastFrame">
		/// change of the position
		/// </param>
		/// <param name="io_changedNow">
		/// change of the size
		/// </param>
		protected void ExpandBounds(Vector2 io_changedSinceLastFrame, Vector2 io_changedNow, bool _propergate = true, string _originChildId = "")
		{
			// If this control has the id of the child that started the growth, recursion stops
			// here, which prevents a loop back to the origin.
			if (!string.IsNullOrEmpty(_originChildId) && mf_name.Equals(_originChildId))
			{
				return;
			}

			Rect test = new Rect(Bounds);

			// The position can only move towards negative values, and the width grows by the same
			// amount, so the right edge stays fixed. The size can only grow. Bounds never shrink
			// here.
			test.x = Mathf.Min(test.x, test.x + io_changedSinceLastFrame.x);
			test.y = Mathf.Min(test.y, test.y + io_changedSinceLastFrame.y);

			test.width = test.width + Bounds.x - test.x;
			test.height = test.height + Bounds.y - test.y;

			test.width = Mathf.Max(test.width, test.width + io_changedNow.x);
			test.height = Mathf.Max(test.height, test.height + io_changedNow.y);

			if (Bounds != test)
			{
				Bounds = test;

				// Growth propagates only while the parent itself has a parent, so the root's
				// bounds stay equal to the screen. Siblings are re-placed after the parent grows.
				if (_propergate && GetParent() != null && GetParent().GetParent() != null)
				{
					GetParent().ExpandBounds(io_changedSinceLastFrame, io_changedNow, _propergate, _originChildId);

					foreach (Control child in GetParent().GetChildren())
					{
						if (child == this)
						{
							continue;
						}

						child.PlaceAt(GameRoot.TargetWidth(), ScreenManager.ResetSubstate(), true);
					}
				}
			}
		}

		/// <summary>
		/// Find the nearest control in any of the given 4 directions.
		/// </summary>
		/// <param name="key">
		/// The direction of the search up/down/left/right.
		/// </param>
		/// <param name="fromControl">
		/// The control to find from <see cref="Control"/>
		/// </param>
		/// <returns>
		/// The nearest Control, null if there is none <see cref="Control"/>
		/// </returns>
		protected Control FindNearestControl(KeyCode key, Control fromControl)
		{
			Control nearestControl = null;
			float nearestDistance = float.MaxValue;

			foreach (Control currentControl in sm_feelers)
			{
				// The control that currently has focus is excluded, so navigation always moves to
				// a different control.
				if (currentControl == mf_mouseOver || 
					!currentControl.IsVisible || 
					!currentControl.IsEnabled() ||
					currentControl.GetState() == null || 
					currentControl.GetState().GetParent() || 
					currentControl.IsOccluded || 
					!currentControl.GetNavigationEnabled())
				{
					continue;
				}
				
				// check if its nearer
				float distance = GetDistanceInDirection(fromControl, currentControl, key);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearestControl = currentControl;
				}
			}
			
			return nearestControl;
		}

		/// <summary>
		/// Lay out this control for the current screen
		/// </summary>
		public void RefreshLayout()
		{
			PlaceAt(GameRoot.TargetWidth(), ScreenManager.ResetSubstate(), false);
		}

		/// <summary>
		/// gets all child controls of specified type from this control and this controls child controls (recursively)
		/// </summary>
		/// <typeparam name="TType">
		/// The type of control we need references to
		/// </typeparam>
		/// <returns>
		/// returns a List with reference to all child controls (recursively) of specified type
		/// </returns>
		public LinkedList<TType> GetAllControlsByType<TType>() where TType : Control
		{
			LinkedList<TType> list = new LinkedList<TType>();
			GetAllControlsByType<TType>(this, list);
			return list;
		}

		/// <summary>
		/// Gets the unscaled center point of the Controls current rect
		/// </summary>
		/// <returns>
		/// The unscaled center point of the Controls current rect
		/// </returns>
		public Vector2 GetCenter()
		{
			Vector2 pos = new Vector2(
				Bounds.x + Bounds.width * 0.5f, 
				Bounds.y + Bounds.height * 0.5f);

			return pos;
		}

		/// <summary>
		/// Gets the Control by its id.
		/// </summary>
		/// <typeparam name="TType">
		/// Type of Control
		/// </typeparam>
		/// <param name="id">
		/// The id
		/// </param>
		/// <returns>
		/// returns the Control with specific id
		/// </returns>
		public TType GetControlById<TType>(string id) where TType : Control
		{
			return GetControlById<TType>(id.GetHashCode());
		}

		/// <summary>
		/// Gets a duplicate of the given GUIStyle with the hover or normal look, depending on the focus.
		/// </summary>
		/// <param name="style">
		/// The GUIStyle
		/// </param>
		/// <returns>
		/// GUIStyle with style.normal = style.hover, style.hover = style.normal or the unchanged one
		/// </returns>
		protected GUIStyle GetStyleForState(GUIStyle style)
		{
			if (GuiHelper.CheckStyle())
			{
				if (GetIsFocused())
				{
					GUIStyle hover = new GUIStyle(style);
					hover.normal = hover.hover;
					return hover;
				}

				GUIStyle normal = new GUIStyle(style);
				normal.hover = normal.normal;
				return normal;
			}

			return style;
		}

		/// <summary>
		/// Gets the mouse Position or the Touch Position (if the device supports touch)
		/// <br/> be aware: the given input position is inverted and resolution dependent
		/// </summary>
		/// <returns>
		/// Return the Mouse or Touch Position
		/// </returns>
		public static Vector2 GetPointerPosition()
		{
			// (-1,-1) is kept on touch platforms when no finger is down. After the conversion it
			// lands outside any normal control.
			Vector2 pointerPosition = new Vector2(-1, -1);

			if (Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.Android)
			{
				if (GameRoot.Touches().Length > 0)
				{
					pointerPosition = GameRoot.Touches()[0].position;
				}
			}
			else
			{
				pointerPosition = GameRoot.MousePosition();
			}
			
			// The pointer is divided by the aspect ratio to undo the root's X scale. Y is flipped
			// because Unity's input origin is bottom-left and IMGUI's is top-left. The result
			// matches the Bounds space.
			pointerPosition.x /= GameRoot.AspectRatio();
			pointerPosition.y = ScreenManager.ResetSubstate() - pointerPosition.y;

			return pointerPosition;
		}

		/// <summary>
		/// Finds the nearest parent control with the given id
		/// </summary>
		/// <returns>
		/// The parent control, null if there is none
		/// </returns>
		public Control FindAncestorById(string id)
		{
			// A root control has no ancestor and returns null.
			return GetParent() == null ? null : FindAncestorByHash(id.GetHashCode());
		}

		/// <summary>
		/// Is the given control a direct child of this control?
		/// </summary>
		public bool ContainsChild(Control child)
		{
			foreach (Control itrChild in Children)
			{
				if (itrChild == child)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// checks for overlaping with given control
		/// </summary>
		/// <param name="io_control">
		/// the control used to check against
		/// </param>
		protected bool OverlapsWith(Control io_control)
		{
			Vector2 changesParent = new Vector2(Bounds.x, Bounds.y) - PivotOffset;
			Vector2 changesChild = new Vector2(io_control.GetBounds().x, io_control.GetBounds().y) - io_control.PivotOffset;

			float parentMinX = changesParent.x;
			float parentMaxX = changesParent.x + Bounds.width;
			float parentMinY = changesParent.y;
			float parentMaxY = changesParent.y + Bounds.height;

			float childMinX = changesChild.x;
			float childMaxX = changesChild.x + io_control.GetBounds().width;
			float childMinY = changesChild.y;
			float childMaxY = changesChild.y + io_control.GetBounds().height;

			bool isOut = parentMinX >= childMaxX || childMinX >= parentMaxX || parentMinY >= childMaxY || childMinY >= parentMaxY; 
			
			return !isOut;
		}

		/// <summary>
		/// Set the dimension immediately
		/// </summary>
		/// <param name="dx">
		/// horizontal dimension
		/// </param>
		/// <param name="dy">
		/// vertical dimension
		/// </param>
		protected void PlaceAt(int dx, int dy, bool first = false)
		{
			// The suspension check applies only to propagated placement (first == true). Direct
			// layout always runs.
			if (first && IsLayoutSuspended())
			{
				return;
			}

			ComputeBounds(dx, dy);
			ApplyGridAlignment(dx, dy, first);
		}

		/// <summary>
		/// Checks if this control can be used by the player
		/// </summary>
		public bool IsInteractive()
		{
			// Only these four types count as interactive. Subclasses are included because of the
			// `is` test.
			return this is Button || this is RadioButton || this is TextInput || this is Slider;
		}

		protected virtual bool IsLayoutSuspended()
		{
			return false;
		}

		/// <summary>
		/// called when derived class should assert its dimension to the given dimensions
		/// </summary>
		/// <param name="dx">
		/// horizontal dimension
		/// </param>
		/// <param name="dy">
		/// vertical dimension
		/// </param>
		protected virtual void ComputeBounds(float dx, float dy)
		{
			// The dirty flag is cleared before layout, so a change made during layout sets it
			// again for the next pass.
			LayoutDirty = false;
			ResolveConflictingAttributes();

			if (GetParent() == null)
			{
				Bounds = new Rect(0, 0, dx, dy);
			}
			else
			{
				// screen related scaling
				float controlIndependentscaleH = IsFirstLayout ?
					1f :
					mf_scale * GetParent().GetBounds().width / GetParent().GetScreenBounds().width + (1 - mf_scale);
				
				// horizontal
				if (GetWidthValue().HasValue)
				{
					float absoluteWidth = GetWidthValue().Value * controlIndependentscaleH;

					if (GetLeftValue().HasValue)
					{
						float l = GetLeftValue().Value * controlIndependentscaleH;

						Bounds.x = GetParent().Bounds.x + l;

						if (WidthIsPercent)
						{
							Bounds.width = GetParent().Bounds.width * absoluteWidth / 100f;

							// A percentage width is clipped so that left + width never passes the
							// parent's right edge. For example, on a 200 wide parent, left 50 with
							// 100% becomes 150.
							if ((Bounds.width + l) > GetParent().Bounds.width)
							{
								Bounds.width = GetParent().Bounds.width - l;
							}
						}
						else
						{
							Bounds.width = absoluteWidth;
						}
					}
					else if (GetRightValue().HasValue)
					{
						float r = GetRightValue().Value * controlIndependentscaleH;

						if (WidthIsPercent)
						{
							Bounds.width = GetParent().Bounds.width * absoluteWidth / 100f;

							if ((Bounds.width + r) > GetParent().Bounds.width)
							{
								Bounds.width = GetParent().Bounds.width - r;
							}
						}
						else
						{
							Bounds.width = absoluteWidth;
						}

						// The width is computed first because the x position is derived from the
						// right inset minus the width.
						Bounds.x = GetParent().Bounds.x + GetParent().Bounds.width - r - Bounds.width;
					}
					else if (GetHorizontalCenterValue().HasValue)
					{
						float h = GetHorizontalCenterValue().Value * controlIndependentscaleH;
						Bounds.width = WidthIsPercent ? GetParent().Bounds.width * absoluteWidth / 100f : absoluteWidth;
						Bounds.x = GetParent().Bounds.x + (GetParent().Bounds.width / 2) - (Bounds.width / 2) + h;

						if (WidthIsPercent)
						{
							// maxX and minX are relative to the parent's origin. Overflow on the
							// right shrinks the width. Overflow on the left shrinks the width and
							// pins x to the parent's left edge. Only one side is corrected per
							// pass.
							float maxX = GetParent().Bounds.width / 2f + Bounds.width / 2f + h;
							float minX = GetParent().Bounds.width / 2f - Bounds.width / 2f + h;

							if (maxX > GetParent().Bounds.width)
							{
								Bounds.width -= maxX - GetParent().Bounds.width;
							}
							else if (minX < 0)
							{
								Bounds.width += minX;
								Bounds.x = GetParent().Bounds.x;
							}
						}
					}
					else
					{
						Logger.LogError(LogCat.GUI, mf_name + ": 'left', 'right' or 'horizontalCenter' has to be set if 'width' is used", null);
					}
				}
				else if (GetRightValue().HasValue && GetLeftValue().HasValue)
				{
					Bounds.x = GetParent().Bounds.x + GetLeftValue().Value * controlIndependentscaleH;
					// With left and right set and no width, the width is whatever remains between
					// the two insets. It can come out negative if the insets exceed the parent.
					Bounds.width = GetParent().Bounds.width - GetRightValue().Value * controlIndependentscaleH - GetLeftValue().Value * controlIndependentscaleH;
				}
				else
				{
					Logger.LogError(LogCat.GUI, mf_name + ": failed to do horizontal layouting", null);
				}
				
				// screen related scaling
				float controlIndependentscaleV = IsFirstLayout ? 
					1f : 
					mf_scale * GetParent().GetBounds().height / GetParent().GetScreenBounds().height + (1 - mf_scale);
				
				// vertical
				if (GetHeightValue().HasValue)
				{
					float absoluteHeight = GetHeightValue().Value * controlIndependentscaleV;
					
					if (GetTopValue().HasValue)
					{
						float t = GetTopValue().Value * controlIndependentscaleV;

						Bounds.y = GetParent().Bounds.y + t;

						if (HeightIsPercent)
						{
							Bounds.height = GetParent().Bounds.height * absoluteHeight / 100f;

							if ((Bounds.height + t) > GetParent().Bounds.height)
							{
								Bounds.height = GetParent().Bounds.height - t;
							}
						}
						else
						{
							Bounds.height = absoluteHeight;
						}
					}
					else if (GetBottomValue().HasValue)
					{
						float b = GetBottomValue().Value * controlIndependentscaleV;

						if (HeightIsPercent)
						{
							Bounds.height = GetParent().Bounds.height * absoluteHeight / 100f;

							if ((Bounds.height + b) > GetParent().Bounds.height)
							{
								Bounds.height = GetParent().Bounds.height - b;
							}
						}
						else
						{
							Bounds.height = absoluteHeight;
						}
						
						Bounds.y = GetParent().Bounds.y + GetParent().Bounds.height - b - Bounds.height;
					}
					else if (GetVerticalCenterValue().HasValue)
					{
						float v = GetVerticalCenterValue().Value * controlIndependentscaleV;
						Bounds.height = HeightIsPercent ? GetParent().Bounds.height * absoluteHeight / 100f : absoluteHeight;
						Bounds.y = GetParent().Bounds.y + (GetParent().Bounds.height / 2) - (Bounds.height / 2) + v;

						if (HeightIsPercent)
						{
							float maxY = GetParent().Bounds.height / 2f + Bounds.height / 2f + v;
							float minY = GetParent().Bounds.height / 2f - Bounds.height / 2f + v;

							if (maxY > GetParent().Bounds.height)
							{
								Bounds.height -= maxY - GetParent().Bounds.height;
							}
							else if (minY < 0)
							{
								Bounds.height += minY;
								Bounds.y = GetParent().Bounds.y;
							}
						}
					}
					else
					{
						Logger.LogError(LogCat.GUI, mf_name + ": 'top', 'bottom' or 'VerticalCenter' has to be set if 'height' is used", null);
					}
				}
				else if (GetBottomValue().HasValue && GetTopValue().HasValue)
				{
					Bounds.y = GetParent().Bounds.y + GetTopValue().Value * controlIndependentscaleV;
					Bounds.height = GetParent().Bounds.height - GetBottomValue().Value * controlIndependentscaleV - GetTopValue().Value * controlIndependentscaleV;
				}
				else
				{
					Logger.LogError(LogCat.GUI, mf_name + ": failed to do vertical layouting", null);
				}
			}
		}
		
		/// <summary>
		/// Check if the given position hits our control.
		/// </summary>
		/// <param name="io_point">
		/// The absolute Position
		/// </param>
		/// <returns>
		/// True if the point is inside the control
		/// </returns>
		public bool ContainsPoint(Vector2 io_point)
		{
			if (GetRotation() == 0)
			{
				return Bounds.Contains(io_point);
			}

			Vector2 lastRotationCenter = new Vector2(Bounds.x, Bounds.y);
			// The pointer is rotated back through the inverse of the control's matrix, relative to
			// the top-left corner. The result is then tested against the unrotated Bounds.
			// GetValueOrDefault gives an all-zero matrix when no matrix has been built yet.
			lastRotationCenter = (Vector2)(Matrix4x4.Inverse(mf_matrix.GetValueOrDefault()) * (Vector4)(io_point - lastRotationCenter)) + lastRotationCenter;

			return Bounds.Contains(lastRotationCenter);
		}

		/// <summary>
		/// Check if the mouse hits our control.
		/// </summary>
		public bool IsMouseOver()
		{
			return ContainsPoint(GetPointerPosition());			
		}

		/// <summary>
		/// Registers the styles of the tooltip controls
		/// </summary>
		public void InitializeTooltipStyles()
		{
			if (GetId().Equals("CanvasTooltip"))
			{
				mf_tooltip = this;
				mf_tooltip.IsVisible = false;
			}
			else if (GetId().Equals("ImageTooltip"))
			{
				// These casts assume the tooltip image and label ids belong to Image and Label
				// controls. Any other type makes the cast null and the call throws.
				mf_background = (this as Image).GetGuiStyle();
			}
			else if (GetId().Equals("LabelTooltip"))
			{
				mf_labelStyle = (this as Label).GetGuiStyle();
			}
		}

		/// <summary>
		/// handles an event if this control has the focus
		/// </summary>
		/// <param name="i_event">
		/// the current event <see cref="System.Object"/>
		/// </param>
		protected virtual void OnEvent(object i_event, ref bool io_handled)
		{
			if (this != mf_mouseOver ||
				GetState() == null || 
				!GetState().IsActive() || 
				GetState().GetParent())
			{
				return;
			}

			if (!GetState().GetChildrenOfType())
			{
				if (i_event is KeyBinding)
				{
					// A KeyBinding event clicks the focused control only when it is a Button. The
					// event is marked handled only when a click happens.
					if (this is Button)
					{
						Button btn = mf_mouseOver as Button;

						if (btn != null)
						{
							io_handled = true;
							btn.Click?.Invoke(btn);
						}
					}
				}
				else if (i_event is KeyCodeBinding)
				{
					KeyCodeBinding m = i_event as KeyCodeBinding;
					OnKeyPressed(m.Key);

					// Arrow-key events are always marked handled, even when no next control is
					// found.
					io_handled = true;
				}
			}
		}

		/// <summary>
		/// When Control becomes the current focused Control
		/// </summary>
		protected virtual void Focus()
		{
			mf_mouseOver = this;
			GUI.FocusControl(mf_mouseOver.GetId());	
		}

		/// <summary>
		/// When the Control loses the focus
		/// </summary>
		protected virtual void Unfocus()
		{
			SetFocused(false);
		}

		/// <summary>
		/// Draw in the GUI, draws the bounds for debugging
		/// </summary>
		public virtual void DrawBackground()
		{
			if (Logger.ShowControlBounds() && IsDrawable() && GetParent() != null)
			{
				bool backup = GUI.enabled;
				GUI.enabled = true;

				if (IsOccluded)
				{
					GUI.Box(Bounds, string.Empty, GuiHelper.OccludedBoundsStyle());
				}
				else
				{
					GUI.Box(Bounds, string.Empty, GuiHelper.BoundsStyle());
				}

				GUI.enabled = backup;
			}
		}

		/// <summary>
		/// Called after the Control and its children are drawn
		/// </summary>
		protected virtual void OnDrawn()
		{
		}

		/// <summary>
		/// moves the focus to the nearest control in the direction of the key
		/// </summary>
		/// <param name="i_key">
		/// key that was pressed <see cref="KeyCode"/>
		/// </param>
		protected virtual void OnKeyPressed(KeyCode i_key)
		{
			Control next = FindNearestControl(i_key, mf_mouseOver);
			
			if (next != null)
			{
				next.SetFocused(true);
			}
		}

		/// <summary>
		/// Aligns the Control inside a grid item and lays out the children
		/// </summary>
		/// <param name="dx">
		/// horizontal dimension
		/// </param>
		/// <param name="dy">
		/// vertical dimension
		/// </param>
		protected virtual void ApplyGridAlignment(int dx, int dy, bool first = false)
		{
			GridItem gridItem = GetParent() as GridItem;

			if (gridItem != null)
			{
				// Alignment inside a grid item applies only when the cell is larger than the
				// control. Otherwise the control keeps its left or top position.
				if (GetParent().Bounds.width > Bounds.width)
				{
					if (gridItem.align == "center")
					{
						Bounds.x += (GetParent().Bounds.width - Bounds.width) * 0.5f;
					}
					else if (gridItem.align == "right")
					{
						Bounds.x += GetParent().Bounds.width - Bounds.width;
					}
				}

				if (GetParent().Bounds.height > Bounds.height)
				{
					if (gridItem.valign == "middle")
					{
						Bounds.y += (GetParent().Bounds.height - Bounds.height) * 0.5f;
					}
					else if (gridItem.valign == "bottom")
					{
						Bounds.y += GetParent().Bounds.height - Bounds.height;
					}
				}
			}

			// Recording the size and aspect ratio used here is what makes NeedsRelayout return
			// false until the screen changes.
			mf_lastUpdateSize.x = dx;
			mf_lastUpdateSize.y = dy;
		
			mf_lastFrameScale = GameRoot.AspectRatio();

			// ScreenBounds are captured only once, at the first layout, as the reference size for
			// later relative scaling. Later passes rebuild the matrix instead.
			if (IsFirstLayout)
			{
				IsFirstLayout = false;

				SetScreenBounds(new Rect(Bounds));
			}
			else
			{
				UpdateMatrix();
			}

			// Children are placed after the parent's final Bounds, including grid alignment,
			// because their positions are relative to it.
			foreach (Control itrChild in Children)
			{
				itrChild.PlaceAt(dx, dy, first);
			}
		}

		/// <summary>
		/// Has the screen changed since the last layout?
		/// </summary>
		public bool NeedsRelayout()
		{
			return mf_lastUpdateSize.x != GameRoot.TargetWidth() || mf_lastUpdateSize.y != ScreenManager.ResetSubstate() || !(mf_lastFrameScale == GameRoot.AspectRatio());
		}

		/// <summary>
		/// Draws a tooltip next to the mouse
		/// </summary>
		/// <param name="message">
		/// Message to Draw<see cref="String"/>
		/// </param>
		protected virtual void DrawTooltip(string message)
		{
			Vector3 mousePos = GameRoot.MousePosition();

			if (mf_tooltip != null)
			{
				GUIContent labelContent = new GUIContent(message);
				Vector2 size = mf_labelStyle.CalcSize(labelContent);

				float defaultH = mf_tooltip.GetBounds().height;
				float defaultW = size.x + defaultH * 0.5f;
				
				// The tooltip is offset 15 pixels from the pointer. The mouse Y is flipped to GUI
				// space. The width is the text width plus half the tooltip height, as padding.
				Rect absoluteRect = ClampToScreen(new Rect(mousePos.x + 15, ScreenManager.ResetSubstate() - mousePos.y + 15, defaultW, defaultH));
					
				if (mf_background != null)
				{
					bool backup = GUI.enabled;
					GUI.enabled = true;
					GUI.Box(absoluteRect, string.Empty, mf_background);
					GUI.enabled = backup;
				}

				if (mf_labelStyle != null)
				{
					GUI.Label(absoluteRect, labelContent, mf_labelStyle);
				}
			}
			else
			{
				Rect absoluteRect = ClampToScreen(new Rect(mousePos.x + 15, ScreenManager.ResetSubstate() - mousePos.y + 15, 130, 25));
					
				GUI.Label(absoluteRect, message);
			}
		}

		/// <summary>
		/// Sets width and height if they can not be derived from the other attributes
		/// </summary>
		protected void SetDefaultSize(float io_width, float io_height)
		{
			if (!GetWidthValue().HasValue)
			{
				// A default size is applied only when the axis is not already fixed by both
				// insets.
				if (!GetLeftValue().HasValue || !GetRightValue().HasValue)
				{
					SetWidthValue(io_width);
				}
			}

			if (!GetHeightValue().HasValue)
			{
				if (!GetTopValue().HasValue || !GetBottomValue().HasValue)
				{
					SetHeightValue(io_height);
				}
			}
		}
		
		/// <summary>
		/// Sets the height
		/// </summary>
		/// <param name="io_height">
		/// new height for the control
		/// </param>
		public virtual void SetHeight(float io_height, bool resize = false)
		{
			if (Bounds.height != io_height)
			{
				Bounds.height = io_height;

				if (resize)
				{
					ApplyGridAlignment(GameRoot.TargetWidth(), ScreenManager.ResetSubstate(), false);
				}
			}
		}

		/// <summary>
		/// Sets the parent.
		/// </summary>
		/// <param name="parent">
		/// The parent <see cref="Control"/>
		/// </param>
		public virtual void OnAddedToParent(Control parent)
		{
			SetParent(parent);
			RefreshTooltip();

			// A child of a GridItem is anchored at 0,0 in the cell, and the cell's align and
			// valign then shift it. The setters also clear any conflicting bottom, right or center
			// values.
			if (GetParent() is GridItem)
			{
				Nullable<float> f_value = 0f;
				SetTopValue(f_value);
				SetLeftValue(f_value);
			}
		}

		/// <summary>
		/// Sets the bounds of the Control
		/// </summary>
		/// <param name="io_rect">
		/// The new bounds <see cref="Rect"/>
		/// </param>
		public virtual void SetBounds(Rect io_rect)
		{
			if (Bounds != io_rect)
			{
				Bounds = io_rect;

				ApplyGridAlignment(GameRoot.TargetWidth(), ScreenManager.ResetSubstate(), false);
			}
		}

		/// <summary>
		/// Sets the rotation of the control.
		/// </summary>
		/// <param name="io_rotation">
		/// The new Control rotation.
		/// </param>
		/// <param name="io_rotate_around_center">
		/// rotate around the center instead of the top left corner
		/// </param>
		public void SetRotation(float io_rotation, bool io_rotate_around_center = false)
		{
			// The angle is normalized the same way as in the constructor. Only a real change
			// invalidates the matrices of this control and its children.
			float aa = (io_rotation + 3600) % 360;

			mf_center_rotation = io_rotate_around_center;

			if (GetRotation() != aa)
			{
				SetRotationInternal(aa);
				InvalidateMatrix();
			}
		}

		/// <summary>
		/// sets the width of the control
		/// </summary>
		/// <param name="io_width">
		/// new width for the control
		/// </param>
		public virtual void SetWidth(float io_width)
		{
			if (Bounds.width != io_width)
			{
				Bounds.width = io_width;

				ApplyGridAlignment(GameRoot.TargetWidth(), ScreenManager.ResetSubstate(), false);
			}
		}

		/// <summary>
		/// Sets the x position.
		/// </summary>
		/// <param name="io_x">The x position.</param>
		public virtual void SetX(float io_x)
		{
			MoveHorizontally(io_x - Bounds.x);
		}

		/// <summary>
		/// Sets the y position.
		/// </summary>
		/// <param name="io_y">The y position.</param>
		public virtual void SetY(float io_y)
		{
			MoveVertically(io_y - Bounds.y);
		}

		/// <summary>
		/// Reloads the tooltip text
		/// </summary>
		public void RefreshTooltip()
		{
			LoadTooltipText(false);
		}
	
		/// <summary>
		/// Loads the tooltip text of the Control
		/// </summary>
		public virtual void LoadTooltipText(bool io_enable)
		{
			TooltipText = StringTable.TranslateOrDefault(GetFullId() + ".TT", string.Empty);
		}

		/// <summary>
		/// Activates the controls of all states in the tree
		/// </summary>
		public static void ActivateTree(ControlNode node)
		{
			SceneState state = node as SceneState;

			if (state != null)
			{
				Control control = state.GetNextSibling() as Control;

				if (control != null)
				{
					control.ActivateRecursively();
				}
			}

			foreach (ControlNode child in node.Children)
			{
				ActivateTree(child);
			}
		}

		public void ActivateRecursively()
		{
			LoadTooltipText(true);

			foreach (Control child in GetChildren())
			{
				child.ActivateRecursively();
			}
		}

		/// <summary>
		/// Once per frame, collects the interactive controls and marks the ones overlapping others
		/// </summary>
		private void UpdateOcclusion()
		{
			// The static feeler list and the occlusion flags are rebuilt at most once per frame,
			// however many roots call Draw.
			if (Time.frameCount == sm_lastFrameUpdate)
			{
				return;
			}

			sm_lastFrameUpdate = Time.frameCount;

			sm_feelers.Clear();

			CollectInteractiveControls(ControlNode.GetRoot());

			for (int i = 0; i < sm_feelers.Count; i++)
			{
				Control control = sm_feelers[i];

				control.IsOccluded = false;

				if (control.IsVisible && control.IsEnabled() && !control.GetState().GetParent())
				{	
					// Each control is compared only with the controls after it in the list. Of any
					// overlapping pair, only the earlier one is marked occluded. Controls that are
					// occluded are skipped by navigation.
					for (int j = i + 1; j < sm_feelers.Count; j++)
					{
						Control other = sm_feelers[j];

						if (!other.IsVisible || !other.OverlapCheckEnabled)
						{
							continue;
						}

						if (control.OverlapsWith(other))
						{
							control.IsOccluded = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// resets the matrix of this control and its children
		/// </summary>
		private void InvalidateMatrix()
		{
			mf_matrix = null;

			foreach (Control itrChild in Children)
			{
				itrChild.InvalidateMatrix();
			}
		}

		/// <summary>
		/// Recursive Method for finding Control of type .
		/// </summary>
		/// <typeparam name="TType">
		/// The Type <see cref="Control"/>
		/// </typeparam>
		/// <param name="control">
		/// The Control <see cref="Control"/>
		/// </param>
		/// <param name="list">
		/// The List<see cref="LinkedList"/>
		/// </param>
		private static void GetAllControlsByType<TType>(Control control, LinkedList<TType> list) where TType : Control
		{
			if (control is TType)
			{
				list.AddLast(control as TType);
			}

			for (int i = 0; i < control.GetChildren().Count; i++)
			{
				GetAllControlsByType<TType>(control.GetChildren()[i], list);
			}
		}

		/// <summary>
		/// Recursive Method for finding Control with id.
		/// </summary>
		/// <param name="hashId">
		/// The hash of the Control id <see cref="Int"/>
		/// </param>
		/// <returns>
		/// The Control <see cref="Control"/>
		/// </returns>
		private TType GetControlById<TType>(int hashId) where TType : Control
		{
			TType child = this as TType;

			if (child != null && mf_hashName == hashId)
			{
				return child;
			}

			for (int i = 0; i < GetChildren().Count; i++)
			{
				child = GetChildren()[i].GetControlById<TType>(hashId);

				if (child != null)
				{
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the nearest parent with the given id hash
		/// </summary>
		private Control FindAncestorByHash(int id)
		{
			// The walk stops at the first ancestor whose id hash matches, or returns null at the
			// root.
			return GetParent() == null || GetParent().mf_hashName == id ? GetParent() : GetParent().FindAncestorByHash(id);
		}

		/// <summary>
		/// focuses the control when the mouse moved onto it
		/// </summary>
		private void UpdateMouseOver()
		{
			if (!GuiHelper.CheckStyle())
			{
				return;
			}

			// The mouse is sampled at most once per frame per control, using LastDrawFrame. Focus
			// changes only when the mouse moves, so keyboard focus survives while the mouse is
			// still.
			if (IsNavigable() && Time.frameCount != LastDrawFrame)
			{
				Vector3 mousePosition = GameRoot.MousePosition();

				bool moved = mousePosition.x != mf_lastMousePosition.x || mousePosition.y != mf_lastMousePosition.y || !(mousePosition.z == mf_lastMousePosition.z);

				mf_lastMousePosition = new Vector3(mousePosition.x, mousePosition.y, mousePosition.z);

				if (moved)
				{
					SetFocused(IsMouseOver());
				}
			}
		}

		/// <summary>
		/// collects the visible interactive controls below the given control
		/// </summary>
		private void CollectInteractiveChildren(Control current)
		{
			foreach (Control child in current.GetChildren())
			{	
				// An invisible control hides its whole subtree from navigation and occlusion.
				if (!child.IsVisible)
				{
					continue;
				}

				if (child.IsInteractive())
				{
					sm_feelers.Add(child);
				}

				CollectInteractiveChildren(child);
			}
		}

		/// <summary>
		/// collects the interactive controls of all states in the tree
		/// </summary>
		private void CollectInteractiveControls(ControlNode current)
		{
			foreach (ControlNode child in current.Children)
			{
				SceneState row = child as SceneState;

				if (row != null)
				{
					Control ch = (Control)row.GetNextSibling();

					if (ch != null)
					{
						CollectInteractiveChildren(ch);
					}
				}

				CollectInteractiveControls(child);
			}
		}

		/// <summary>
		/// updates the rotation matrix of the control, combined with the parent's matrix
		/// </summary>
		private void UpdateMatrix()
		{
			if (GetRotation() == 0)
			{
				mf_matrix = Matrix4x4.identity;
			}
			else
			{
				Vector3 rotationCenter = mf_center_rotation ? new Vector3(Bounds.x + Bounds.width / 2f, Bounds.y + Bounds.height / 2f, 0) : new Vector3(Bounds.x, Bounds.y, 0);
				
				// Rotation is applied about rotationCenter: translate the center to the origin,
				// rotate about Z, then translate back. Without the outer translations the control
				// would swing around the screen origin.
				mf_matrix = Matrix4x4.TRS(rotationCenter, Quaternion.identity, Vector3.one)
					* Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(GetRotation(), Vector3.forward), Vector3.one)
						* Matrix4x4.TRS(-rotationCenter, Quaternion.identity, Vector3.one);
			}

			if (GetParent() != null)
			{
				// The parent's matrix is multiplied on the left, so a child inherits every
				// rotation above it and the root's aspect scale. Draw updates parents before
				// children, so the parent's matrix is normally set by the time a child needs it.
				mf_matrix = GetParent().mf_matrix * mf_matrix;
			}
			else
			{
				// Only the root applies the horizontal aspect-ratio scale. Children get it through
				// the parent multiplication, so it is applied once per tree.
				Vector2 scale = new Vector2(GameRoot.AspectRatio(), 1f);
				Matrix4x4 scaleMatrix = Matrix4x4.identity;
				scaleMatrix.SetTRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(scale.x, scale.y, 1f));

				mf_matrix = scaleMatrix * mf_matrix;
			}
		}
		#endregion
	}
}
