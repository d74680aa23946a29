/*
 * Turns sampled control values into press events on a KeyEventStream. Subclasses fill
 * CurrentValues in Sample. Update writes all seven values on the first call after construction or
 * MarkDirty, and after that only the values that changed since the previous call, each tagged with
 * the given frame.
 */
using System.Collections.Generic;
using Startup;
using Client;
using UnityEngine;
using App.Hud;

namespace App.Achievements
{
	public abstract class ControlSamplerBase
	{
		public enum ControlAxis
		{
			Throttle,
			ThrottleAlt,
			Brake,
			BrakeAlt,
			Lean,
			LeanAlt,
			Clutch,
			ClutchAlt
		}

		protected float[] CurrentValues = new float[ 7 ];
		protected float[] PreviousValues = new float[ 7 ];

		protected bool IsInitialized;
		protected RaceManager GameSettings;
		protected int DelayedFrames;
		protected List<TouchDriveInput> Triggers;

		public ControlSamplerBase()
		{
			GameSettings = SceneState.aM<RaceManager>();
		}

		public void MarkDirty()
		{
			IsInitialized = false;
		}
		
		public void Update( ref KeyEventStream keyEvents, int frame )
		{
			if( keyEvents == null )
				return;
			
			// While the focus biker is stopped, every value is set to 0 instead of sampled, so the
			// drop to zero is written once, as a change.
			if( GameSettings.GetWorld().FocusBiker.IsStopped )
			{
				for( int i = 0; i < 7; i++ )
					CurrentValues[ i ] = 0;
			}
			else
			{
				Sample();
			}
			
			if( !IsInitialized )
			{
				IsInitialized = true;

				for( int i = 0; i < 7; i++ )
					keyEvents.AddPress( frame, i, CurrentValues[ i ] );
			}
			else
			{
				for( int i = 0; i < 7; i++ )
				{
					if( CurrentValues[ i ] != PreviousValues[ i ] )
						keyEvents.AddPress( frame, i, CurrentValues[ i ] );
				}
			}
			
			// Copying after writing makes the next call compare against exactly what was just
			// emitted.
			CurrentValues.CopyTo(PreviousValues, 0);
		}

		protected abstract void Sample();
		
	}
}
