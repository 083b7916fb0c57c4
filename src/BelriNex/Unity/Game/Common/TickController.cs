/*
 * Fixed-interval ticks measured in milliseconds of Unity's Time.time, to be polled once per frame
 * through UpdateCurentTick, which reports when a tick falls due and how far the current tick has
 * progressed. SpeedUp divides the interval, and Pause holds the next tick at the current time.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Common
{
	public class TickController
	{
		public TickController(int tickMilliseconds)
		{
			RestartTicks(tickMilliseconds);
		}
		
		public float CurrentTickProgress { get; private set; }
		
		public int TickMilliseconds { get; private set; }
		
		public int SpeedUp { get; set; }
		
		public bool Pause { get; set; }
		
		public void RestartTicks(int tickMilliseconds)
		{
			TickMilliseconds = tickMilliseconds;
			// The first tick fires on the next update; SpeedUp is reset to 1.
			_nextTick = (int) (Time.time * 1000);
			SpeedUp = 1;
		}

		public bool UpdateCurentTick()
		{
			int now = (int) (Time.time * 1000);
			bool onTick = false;
			// SpeedUp must not be zero here, since it is the divisor.
			int interval = TickMilliseconds/SpeedUp;

			if (Pause)
			{
				// While paused, the next tick follows the clock, so a tick fires as soon as the
				// pause ends.
				_nextTick = now;
			}
			else if (now >= _nextTick)
			{
				// Adding to the previous due time instead of to now keeps the ticks on a fixed
				// grid. Example: interval 500, due at 1000, now 1200: the tick fires, the next one
				// is due at 1500, and progress is 1 - 300 / 500 = 0.4.
				_nextTick += interval;
				onTick = true;
			}
			
			CurrentTickProgress = Mathf.Clamp01(1f - ((_nextTick - now) / (float) interval));
			return onTick;
		}

		private int _nextTick;
	}
}
