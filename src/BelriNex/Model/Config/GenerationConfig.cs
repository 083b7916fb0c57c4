using System;
using Common.Nexus;

namespace BelriNex.Model.Config {
    /// <summary>
    /// Timing rules for generating things up to a cap of Total. Each delay is a random span between
    /// Min and Max plus Inc times the current count. Process catches up on overdue generations;
    /// Update only ever moves the next time earlier.
    /// </summary>
    public struct GenerationConfig {
		public TimeSpan Min;
		public TimeSpan Max;
		public TimeSpan Inc;
		public int Total;

		public override string ToString() {
			return string.Format("{{Min: {0}, Max: {1}, Inc: {2}, Total: {3}}}", Min, Max, Inc, Total);
		}

		public bool Process<TKey>(DateTime now, ref DateTime next, TKey key, IGenerationContext<TKey> context, IRandom random) {
			bool result = false;
			// A Total of 0 or less turns generation off, and nothing happens before the scheduled
			// time.
			if(now >= next && Total > 0) {
				int count = context.Count(key);
				if(count < Total) {
					// Can generate several times in one call when now is well past next, pushing
					// next forward after each success. It stops at Total or as soon as the context
					// declines to generate.
					while(now >= next && count < Total) {
						if(context.Generate(key, random)) {
							count++;
							next += RandomDelay(count, random);
							result = true;
						} else
							break;
					}
				} else {
					// Already at the cap: next is parked at MaxValue so later calls do nothing
					// until Update brings it back.
					next = DateTime.MaxValue;
					result = true;
				}
			}
			return result;
		}

		public TimeSpan RandomDelay(int count, IRandom random) {
			// Example: Inc 10 s, count 2 and a random part of 5 s give a delay of 25 s.
			return TimeSpan.FromTicks(Inc.Ticks * count + RandomUtils.Next(random, Min.Ticks, Max.Ticks));
		}

		public bool Update<TKey>(DateTime now, ref DateTime next, TKey key, Func<TKey, int> counter, IRandom random) {
			if(Total != 0) {
				int c = counter(key);
				if(c < Total) {
					var dt = now + RandomDelay(c, random);
					// Only an earlier time replaces next, so a generation that is already sooner
					// is never postponed.
					if(dt < next) {
						next = dt;
						return true;
					}
				}
			}
			return false;
		}
    }
}
