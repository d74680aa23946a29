/*
 * Base for touch controls. Update routes to UpdateTouches on iPhone or Android, or when
 * Logger.A(DebugFlags.aav) is true, and otherwise to UpdateMouse. UpdateTouches passes the finger
 * id of each ended or canceled touch to OnTouchReleased. Every other touch, new ones included,
 * goes to OnTouchMoved, and subclasses override these hooks.
 */
using System;
using UnityEngine;
using App2;
using Logger = Core.Logger;

namespace App.Achievements
{
	public class TouchInputBase : ICloneable
	{
		public string Label;
		
		protected float TopZoneY;
		
		public TouchInputBase( string name )
		{
			// Read once at construction: 80% of the screen height, e.g. 512 on a 640-pixel screen.
			this.TopZoneY = Screen.height * 0.8f;

			Label = name;
		}
		
		public object Clone()
		{
			// Shallow copy, so reference fields are shared with the original.
			return MemberwiseClone();
		}
		
		protected virtual void OnTouchReleased( int id )
		{

		}

		public virtual void Update()
		{
			if( Logger.A( DebugFlags.aav ) ||
				Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.Android )
			{
				UpdateTouches();
			}
			else
			{
				UpdateMouse();
			}
		}

		protected virtual void UpdateMouse()
		{
			
		}
		
		protected virtual void UpdateTouches()
		{
			for( int n = 0; n < GameRoot.Touches().Length; n++ )
			{
				Touch tmpTouch = GameRoot.Touches()[ n ];
				int id = tmpTouch.fingerId;
				
				if( tmpTouch.phase == TouchPhase.Ended ||
					tmpTouch.phase == TouchPhase.Canceled )
				{
					OnTouchReleased( id );
					continue;
				}
				
				OnTouchMoved( tmpTouch );
			}
		}

		protected virtual void OnTouchMoved( Touch touch )
		{
		
		}
	}
}
