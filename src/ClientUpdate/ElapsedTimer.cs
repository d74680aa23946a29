/*
 * Measures time since Start() against one of two clocks picked at construction: the value of
 * Logger.i() for REALTIME, or Unity's Time.time for GAMETIME.
 */
using Core;
using UnityEngine;

namespace ClientUpdate
{
	public class ElapsedTimer
	{
		TimeBase timeBase;
		
		double? startTime;

		public ElapsedTimer(TimeBase l)
		{
			this.timeBase = l;
		}

		public double GetElapsed()
		{
			double? value = this.startTime;
			if (!value.HasValue)
			{
				Logger.A("no timestamp set");
				// Before Start() there is no start time, so the result is 0 rather than a reading.
				return 0.0;
			}
			return this.GetCurrentTime() - this.startTime.Value;
		}

		public void Start()
		{
			this.startTime = new double?(this.GetCurrentTime());
		}

		public void Shift(double l)
		{
			ElapsedTimer timer = this;
			double? value = timer.startTime;
			// Moving the start forward by l lowers every later reading by l. For example, started
			// at 100, shifted by 5 and read at 110 gives 5. An unstarted timer stays unstarted.
			timer.startTime = ((!value.HasValue) ? null : new double?(value.Value + l));
		}

		private double GetCurrentTime()
		{
			switch (this.timeBase)
			{
			case TimeBase.REALTIME:
				return Logger.i();
			case TimeBase.GAMETIME:
				return (double)Time.time;
			default:
				Logger.A("invalid value in mTimeBase");
				return 0.0;
			}
		}
	}
}
