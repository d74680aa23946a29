/*
 * Tracks one on-screen button held by a single finger or the mouse, hit-tested either as a
 * rectangle or as a circle. ActiveFingerId -1 means released. A claimed touch keeps updating
 * PressPosition and NormalizedPosition until ReleaseFinger or OnMouseUp clears it.
 */
using UnityEngine;

namespace App.Achievements
{
	public class TouchButton
	{
		public int ActiveFingerId;
		public string Label;
		
		public Vector2 NormalizedPosition;
		public Rect Bounds;
		
		public Vector2 PressPosition;
		public Vector2 TouchCenter;

		public float TouchRadius;

		/// <summary>
		/// Rectangle button: TouchRadius 0 makes HandleTouch test Bounds.
		/// </summary>
		public TouchButton( string name, Rect rect )
		{
			this.Label = name;
			ActiveFingerId = -1;
			NormalizedPosition = Vector2.zero;
			Bounds = rect;
			this.TouchRadius = 0;
		}

		/// <summary>
		/// This is used to init the HotSpots. Please use floats between 0 / 0 to 1 / 1. Use the radius as float, it relates to the screen width
		/// </summary>
		public TouchButton( string name, Vector2 pos, float r )
		{
			this.Label = name;
			ActiveFingerId = -1;
			NormalizedPosition = Vector2.zero;
			// E.g. pos (0.5, 0.25) and r 0.1 on a 960x640 screen give centre (480, 160) and radius
			// 96 pixels; the screen size is read only here.
			TouchCenter = new Vector2( pos.x * Screen.width, pos.y * Screen.height );
			this.TouchRadius = r * Screen.width;
		}

		public bool IsPressed()
		{ 
			return ActiveFingerId > -1; 
		}

		public bool ReleaseFinger( int id )
		{
			if( id == ActiveFingerId )
			{
				ActiveFingerId = -1;
				return true;
			}
			
			return false;
		}

		public bool OnMouseDown( Vector2 mousePos )
		{
			if( Bounds.Contains( mousePos ) )
			{
				// The mouse always claims finger id 0.
				this.ActiveFingerId = 0;
				this.PressPosition = mousePos;
				this.NormalizedPosition = this.PressPosition;
				this.NormalizedPosition.x /= Screen.width;
				this.NormalizedPosition.y /= Screen.height;
				return true;
			}
			
			return false;
		}

		public bool OnMouseUp()
		{
			if( ActiveFingerId > -1 )
			{
				this.ActiveFingerId = -1;
				return true;
			}

			return false;
		}

		public bool HandleTouch( Touch touch )
		{
			bool ret = false;
			
			// A touch is claimed only in its Began phase inside the zone. After that, the same
			// finger keeps matching wherever it moves.
			if( TouchRadius == 0 )
				ret = ( touch.phase == TouchPhase.Began &&
				                this.Bounds.Contains( touch.position ) ) ||
				                ( touch.fingerId == this.ActiveFingerId );
			else
				ret = ( touch.phase == TouchPhase.Began &&
				                ( ( touch.position - this.TouchCenter ).magnitude < this.TouchRadius ) ) ||
				                ( touch.fingerId == this.ActiveFingerId );

			if( ret )
			{
				this.ActiveFingerId = touch.fingerId;
				this.PressPosition = touch.position;
				// Divided by screen size: (240, 320) on 960x640 gives (0.25, 0.5).
				this.NormalizedPosition = this.PressPosition;
				this.NormalizedPosition.x /= Screen.width;
				this.NormalizedPosition.y /= Screen.height;

				return true;
			}

			return false;
		}
	}
}
