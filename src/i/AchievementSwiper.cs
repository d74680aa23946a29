using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace i
{
	/// <summary>
	/// Swipes through the pages (the child canvases) of a canvas. In paged mode a release
	/// settles on the nearest page, or on the next one in the swipe's direction. A tap calls apf
	/// with the control under the pointer; a page change calls apG (new page, previous page).
	/// </summary>
	public class AchievementSwiper : CanvasScroller
	{
		public enum ii
		{
			apN,
			apn
		}

		public static class SwipeMode
		{
			public const ii Paged = ii.apN;
		}

		public Action<int, int> apG;
		public Action<Control, Vector2> apf;

		/// <summary>
		/// A swipe past the last page goes on to the first and back
		/// </summary>
		public bool apg = true;

		private const float MinSwipeDistance = 40f;

		private readonly ii mf_mode;
		private List<Canvas> mf_pages = new List<Canvas>();
		private int mf_page;

		public AchievementSwiper(Canvas canvas, ScrollPresets.ik direction, ii mode) : base(canvas, direction)
		{
			mf_mode = mode;
		}

		public Action<int, int> OnPageChanged
		{
			get { return apG; }
			set { apG = value; }
		}

		/// <summary>
		/// Takes the shown canvases of the canvas's content canvas as pages, in their order on
		/// screen: the callers add their pages to CanvasSwipeContent inside CanvasSwipe
		/// </summary>
		public new void A()
		{
			Canvas content = Canvas.GetChildren().OfType<Canvas>().FirstOrDefault();
			mf_pages = content == null ? new List<Canvas>() : content.GetChildren().OfType<Canvas>().Where(p => p.IsVisible).OrderBy(p => Along(new Vector2(p.GetBounds().x, p.GetBounds().y))).ToList();
			mf_page = Mathf.Clamp(mf_page, 0, Mathf.Max(0, mf_pages.Count - 1));
		}

		/// <summary>
		/// Shows the page that is or holds the given canvas
		/// </summary>
		public void a(Canvas page)
		{
			int index = mf_pages.FindIndex(p => p == page || page.FindAncestorById(p.GetId()) == p);

			if (index >= 0)
			{
				ShowPage(index);
			}
		}

		public void ScrollTo(Canvas page)
		{
			a(page);
		}

		public new void Reset()
		{
			A();
			ShowPage(0);
		}

		/// <summary>
		/// Reads the pages again and stays on the current one
		/// </summary>
		public void c()
		{
			A();
			ShowPage(mf_page);
		}

		protected override void OnReleased()
		{
			Velocity = 0f;

			if (DragDistance < 5f)
			{
				if (apf != null)
				{
					Vector2 pointer = Control.GetPointerPosition();
					apf(FindControlAt(Canvas, pointer), pointer);
				}
			}

			if (mf_mode != ii.apN || mf_pages.Count == 0)
			{
				return;
			}

			int nearest = 0;

			for (int p = 1; p < mf_pages.Count; p++)
			{
				if (Mathf.Abs(PageOffset(p) - Offset()) < Mathf.Abs(PageOffset(nearest) - Offset()))
				{
					nearest = p;
				}
			}

			// A swipe that stays short of half a page still moves on one page in its direction.
			if (nearest == mf_page && DragDistance >= MinSwipeDistance && Offset() != PageOffset(mf_page))
			{
				nearest = Offset() < PageOffset(mf_page) ? mf_page + 1 : mf_page - 1;
			}

			ShowPage(nearest);
		}

		private float PageOffset(int page)
		{
			Rect bounds = Canvas.GetBounds();
			Rect r = mf_pages[page].GetBounds();
			return -((Horizontal ? r.x - bounds.x : r.y - bounds.y) - Offset());
		}

		private void ShowPage(int page)
		{
			if (mf_pages.Count == 0)
			{
				return;
			}

			page = apg ? (page + mf_pages.Count) % mf_pages.Count : Mathf.Clamp(page, 0, mf_pages.Count - 1);

			float offset = PageOffset(page);
			Canvas.A((Vector2?)(Horizontal ? new Vector2(offset, 0f) : new Vector2(0f, offset)));

			int previous = mf_page;
			mf_page = page;

			if (apG != null)
			{
				apG(page, previous);
			}
		}

		private static Control FindControlAt(Control parent, Vector2 point)
		{
			// Pages are placed by position, not inside their swiped content canvas, so every
			// shown child is searched, the innermost control under the point first.
			foreach (Control child in parent.GetChildren())
			{
				if (child.IsVisible)
				{
					Control inner = FindControlAt(child, point);
					if (inner != null || child.ContainsPoint(point))
					{
						return inner ?? child;
					}
				}
			}

			return null;
		}
	}
}
