/*
 * Produces fixed integer sequences by chaining three lazy iterators. QuickLinqExtension emits an
 * endless doubling series, QuickLinqSequence folds it into count derived values, and
 * QuickLinqScramble XORs up to seven of those with a seed. Nothing runs until the result is
 * enumerated.
 */
using MelveVia.Migrate.Common;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core;

static class CoreFeatures
{
    internal static IEnumerable<int> QuickLinqExtension()
    {
        var value = 1;

        // Yields 1, 2, 4, 8, 16, 32; 64 is then replaced by 5, giving 5, 10, 20, 40 and so on.
        // Multiples of five never equal 64, so the reset fires only once.
        while (true)
        {
            yield return value;

            value += value;

            if (value == 64)
            {
                value = 5;
            }
        }
    }

    internal static IEnumerable<int> QuickLinqSequence(int count)
    {
        var previous = 0;
        var current = 1;

        foreach (var item in QuickLinqExtension())
        {
            yield return current;

            count--;

            // Count is checked only after a value is yielded, so a count of 1 yields just the
            // starting value 1.
            if (count == 0)
            {
                yield break;
            }

            var last = current;
            current = (last + previous + count) ^ (-1358275320 + item);
            previous = last;
        }
    }

    internal static IEnumerable<int> QuickLinqScramble(int seed)
    {
        var remaining = 7;

        // Stops after seven values, or earlier when the sequence for seed has fewer.
        foreach (var item in QuickLinqSequence(seed))
        {
            var value = item ^ seed;

            if ((value & 3) == 0)
            {
                value ^= 2005660044;
            }

            remaining--;

            if ((value & 15) == 0)
            {
                value ^= -1189707964;
            }

            yield return value;

            if (remaining == 0)
            {
                yield break;
            }
        }
    }
}
