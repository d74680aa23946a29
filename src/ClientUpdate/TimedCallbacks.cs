/*
 * Queues actions to run later, either after a number of frames or after an amount of time measured
 * by Logger.i(), in two CallbackTimer queues. Nothing fires unless Update() is called, which
 * passes each queue its current clock value.
 */
using Core;
using Startup;
using System;
using UnityEngine;

namespace ClientUpdate
{
    public class TimedCallbacks
    {
        public delegate void IndexedCallback(int count);

        Startup.CallbackTimer<int> frameCallbacks = new Startup.CallbackTimer<int>();
		Startup.CallbackTimer<double> timeCallbacks = new Startup.CallbackTimer<double>();


        public TimedCallbacks()
        {

        }

        public void ScheduleAfterFrames(Action l, int m)
        {
            this.frameCallbacks.Add(Time.frameCount + m, l);
        }

        public void ScheduleAfterSeconds(Action l, double m)
        {
            this.timeCallbacks.Add(Logger.i() + (double)m, l);
        }

        public void ScheduleRepeated(IndexedCallback l, double m, double n, int o)
        {
            for (int p = 0; p < o; p++)
            {
				// The copy gives each delegate its own index, where capturing p would share one
				// variable. With m=1, n=0.5 and o=3, calls run at now+1, +1.5 and +2 with 0, 1 and
				// 2.
				int q = p;
				this.timeCallbacks.Add(Logger.i() + m + n * (double)q, delegate {
					l(q);
				});
			}
		}

		public void ClearAll()
		{
			this.timeCallbacks.Clear();
			this.frameCallbacks.Clear();
		}

		public bool IsIdle()
		{
			return this.timeCallbacks.IsEmpty() && this.frameCallbacks.IsEmpty();
		}

		public void ScheduleImmediate(Action l)
		{
			// Removes l from both queues instead of running it.
			this.frameCallbacks.Remove(l);
			this.timeCallbacks.Remove(l);
		}

		public void A(Action l, int m)
		{
			this.ScheduleAfterFrames(l, m);
		}

		public void A(Action l, double m)
		{
			this.ScheduleAfterSeconds(l, m);
		}

		public void A(Action l)
		{
			this.ScheduleAfterFrames(l, 0);
		}

		public void A()
		{
			this.ClearAll();
		}

		public void Update()
		{
			this.timeCallbacks.Update(Logger.i());
			this.frameCallbacks.Update(Time.frameCount);
		}
	}
}
