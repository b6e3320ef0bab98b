/*
 * Delays a caller of a named event until limitSpan has passed since the oldest of its last
 * eventLimit calls, this one included. Call times are kept per name in a shared dictionary under a
 * lock, and the wait happens outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Common
{
	public static class RateLimiter
	{
		private static Dictionary<string, List<DateTime>> s_eventCalls = new Dictionary<string, List<DateTime>>();

		public static async Task LimitEvent(string eventName, TimeSpan limitSpan, int eventLimit)
		{
			List<DateTime> eventHistory = CheckLimit(eventName, eventLimit);

			if (eventHistory.Count >= eventLimit)
			{
				// History holds at most eventLimit entries counting this call, so this is its
				// oldest. Limit 3, span 1s, calls at 0, 0.2 and 0.4s: the third call waits 0.6s.
				DateTime startTime = eventHistory[eventHistory.Count - eventLimit];
				TimeSpan diff = DateTime.UtcNow - startTime;
				if (diff < limitSpan)
				{
					await Task.Delay(limitSpan - diff);
				}
			}
		}

		private static List<DateTime> CheckLimit(string eventName, int eventLimit)
		{
			lock (s_eventCalls)
			{
				if (!s_eventCalls.ContainsKey(eventName))
				{
					s_eventCalls.Add(eventName, new List<DateTime>());
				}

				List<DateTime> calls = s_eventCalls[eventName];
				calls.Add(DateTime.UtcNow);

				if (calls.Count > eventLimit)
				{
					// Keep only the most recent calls up to the limit
					calls.RemoveRange(0, calls.Count - eventLimit);
				}

				// A copy is returned so LimitEvent can read it after the lock is released.
				return new List<DateTime>(calls);
			}
		}
	} // class
} // namespace
