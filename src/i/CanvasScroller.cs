using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace i
{
	/// <summary>
	/// Scrolls the children of a canvas along one axis while the pointer drags inside it, within
	/// the extent of the children. Call Update once per frame.
	/// </summary>
	public class CanvasScroller
	{
		/// <summary>
		/// The content glides on after the pointer is released
		/// </summary>
		public bool app = true;

		protected readonly Canvas Canvas;
		protected readonly bool Horizontal;
		protected bool Dragging;
		protected float DragDistance;
		protected float Velocity;
		private float mf_lastPointer;

		public CanvasScroller(Canvas canvas, ScrollPresets.ik direction)
		{
			Canvas = canvas;
			Horizontal = direction == ScrollPresets.ik.apv;
		}

		public virtual void Update()
		{
			if (Canvas == null || !Canvas.IsVisibleInHierarchy())
			{
				return;
			}

			float pointer = Along(Control.GetPointerPosition());

			if (Input.GetMouseButtonDown(0) && Canvas.IsMouseOver())
			{
				Dragging = true;
				DragDistance = 0f;
				Velocity = 0f;
				mf_lastPointer = pointer;
			}
			else if (Dragging && Input.GetMouseButton(0))
			{
				float delta = pointer - mf_lastPointer;
				mf_lastPointer = pointer;
				DragDistance += Mathf.Abs(delta);
				Velocity = delta;
				ScrollTo(Offset() + delta);
			}
			else if (Dragging)
			{
				Dragging = false;
				OnReleased();
			}
			else if (app && Velocity != 0f)
			{
				Velocity = Mathf.Abs(Velocity) < 0.5f ? 0f : Velocity * 0.9f;
				ScrollTo(Offset() + Velocity);
			}
		}

		/// <summary>
		/// Scrolls back to the start
		/// </summary>
		public void A()
		{
			Velocity = 0f;
			Canvas.A((Vector2?)Vector2.zero);
		}

		public void Reset()
		{
			A();
		}

		/// <summary>
		/// Keeps the offset within the children after they changed
		/// </summary>
		public void Refresh()
		{
			ScrollTo(Offset());
		}

		protected virtual void OnReleased()
		{
			if (!app)
			{
				Velocity = 0f;
			}
		}

		protected float Along(Vector2 v)
		{
			return Horizontal ? v.x : v.y;
		}

		protected float Offset()
		{
			return Along(Canvas.aQr);
		}

		/// <summary>
		/// How far the children, and the pages in a content child, reach beyond the canvas (0 when
		/// they fit)
		/// </summary>
		protected float Overflow()
		{
			Rect bounds = Canvas.GetBounds();
			float end = 0f;

			foreach (Control child in Canvas.GetChildren().Concat(Canvas.GetChildren().SelectMany(c => c.GetChildren())))
			{
				Rect r = child.GetBounds();
				float childEnd = Horizontal ? r.x + r.width - bounds.x : r.y + r.height - bounds.y;
				end = Mathf.Max(end, childEnd - Offset());
			}

			return Mathf.Max(0f, end - (Horizontal ? bounds.width : bounds.height));
		}

		protected void ScrollTo(float offset)
		{
			offset = Mathf.Clamp(offset, -Overflow(), 0f);
			Canvas.A((Vector2?)(Horizontal ? new Vector2(offset, 0f) : new Vector2(0f, offset)));
		}
	}
}
