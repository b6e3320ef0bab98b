using System;
using System.Threading;

namespace MelveVia.Migrate.Common
{
	public class RetryHelper
	{
		public const int THREAD_SLEEP = 200;
		public const int MAX_SLEEP_TIME = 10000;

		/// <summary>
		/// The sleep time is incremental based upon how many failures there are already
		/// This will smoothly increase the time it takes to sleep as failures come in
		/// </summary>
		/// <param name="retryCount">retry count so far</param>
		/// <param name="baseTime">baseTime of the first sleep in milliseconds</param>
		/// <param name="maxTime">max time 1 single retry will sleep in milliseconds</param>
		public static void Backoff(int retryCount, int baseTime = THREAD_SLEEP, int maxTime = MAX_SLEEP_TIME)
		{
			Thread.CurrentThread.Join(GetBackoffTime(retryCount, baseTime, maxTime));
		}

		public static int GetBackoffTime(int retryCount, int baseTime = THREAD_SLEEP, int maxTime = MAX_SLEEP_TIME)
		{
			// Non-positive caps fall back to MAX_SLEEP_TIME, so zero never means "no wait".
			if (maxTime <= 0)
			{
				maxTime = MAX_SLEEP_TIME;
			}

			// Grows by 1.3 each retry. For base 250, retry 10 gives 250 * 13.79, which is about
			// 3447 ms.
			int sleepTimeMs = (int)(baseTime * Math.Pow(1.3, retryCount));

			if (sleepTimeMs < 0)
			{
				// A negative product is taken as overflow and pinned to the cap.
				sleepTimeMs = maxTime; //overflow, use the max time
			}

			// Jitter is added after the cap, so the result can run slightly above maxTime.
			return Math.Min(maxTime, sleepTimeMs) + SafeRandom.Next(0, 100);
		}

		/// <summary>
		/// The shared default allows 25 retries, not the 20 in
		/// RetryExecuterManualConfiguration.Default().
		/// </summary>
		private static IRetryExecuter defaultRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(25, 250, MAX_SLEEP_TIME));
		public static IRetryExecuter GetDefault()
		{
			return defaultRetryExecuter;
		}

		/// <summary>
		/// Set the default actions
		/// </summary>
		/// <param name="retryCount">number of retries</param>
		/// <param name="sleepTime">milisecs of sleep between retries</param>
		public static void SetDefaultParams(int retryCount, int sleepTime)
		{
			// This swaps in a new shared instance. Callers that already hold the old one keep its
			// settings.
			defaultRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount, sleepTime, MAX_SLEEP_TIME));
		}
	}
}
