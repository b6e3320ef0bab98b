using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Random numbers that any thread may draw at the same time.
    /// </summary>
    public static class SafeRandom
    {
        /// <summary>
        /// A number from minValue up to, but not including, maxValue.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            return Random.Shared.Next(minValue, maxValue);
        }

        /// <summary>
        /// A number from minValue up to and including maxValue.
        /// </summary>
        public static int NextInclusive(int minValue, int maxValue)
        {
            return (int)Random.Shared.NextInt64(minValue, (long)maxValue + 1);
        }
    }
}
