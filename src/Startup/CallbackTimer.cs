/*
 * Schedules callbacks against ordered keys such as times. Add merges callbacks that share a key
 * into one multicast delegate, and Update fires and drops each entry whose key is not past the
 * given value, in ascending key order.
 */
using System;
using System.Collections.Generic;

namespace Startup
{
	internal class CallbackTimer<T0> where T0 : IComparable
	{
		private SortedList<T0, Action> callbacks = new SortedList<T0, Action>();

		public CallbackTimer()
		{
		}

		public void Add(T0 l, Action m)
		{
			Action oldEvent;

			// SortedList keys are unique, so a second callback for the same key is combined into
			// the existing delegate, and the entry is removed and added again.
			if (this.callbacks.TryGetValue(l, out oldEvent))
			{
				oldEvent += m;
				this.callbacks.Remove(l);
			}
			else
			{
				oldEvent = m;
			}

			if (oldEvent != null)
			{
				this.callbacks.Add(l, oldEvent);
			}
			else
			{
				Core.Logger.LogAssert("Timer.Add(): can't add empty callback");
			}
		}

		public void Clear()
		{
			this.callbacks.Clear();
		}

		public bool IsEmpty()
		{
			return this.callbacks.Count <= 0;
		}

		public void Remove(Action l)
		{
			while (true)
			{
				var idx = this.callbacks.IndexOfValue(l);
				if (idx < 0)
				{
					return;
				}

				this.callbacks.RemoveAt(idx);
			}
		}

		public void Update(T0 now)
		{
			while (this.callbacks.Count > 0)
			{
				if (this.callbacks.Keys[0].CompareTo(now) > 0)
				{
					return;
				}

				var oldEvent = this.callbacks.Values[0];
				this.callbacks.RemoveAt(0);

				if (oldEvent != null)
				{
					oldEvent();
				}
				else
				{
					Core.Logger.LogAssert("Timer.Update(): callback is null");
				}
			}
		}
	}
}
