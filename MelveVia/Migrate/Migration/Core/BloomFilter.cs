/*
 * A Bloom filter over a fixed bit array. The constructor sizes it from the expected count and the
 * target false-positive rate. Add sets bits and MightContain tests them, and both derive the same
 * positions from one caller-supplied pair of 64-bit hashes. Items cannot be removed. A false from
 * MightContain is certain, while a true may be a false positive.
 */
using System;
using System.Collections;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// A BitArray-backed Bloom filter with configurable hash functions.
/// </summary>
public sealed class BloomFilter<T>
{
    private readonly BitArray _bits;
    private readonly int _hashCount;
    private readonly Func<T, (ulong, ulong)> _hash;

    public BloomFilter(long expectedElementCount, double falsePositiveRate, Func<T, (ulong, ulong)> hash)
    {
        if (expectedElementCount <= 0)
            throw new ArgumentOutOfRangeException(nameof(expectedElementCount));
        if (falsePositiveRate <= 0 || falsePositiveRate >= 1)
            throw new ArgumentOutOfRangeException(nameof(falsePositiveRate));

        // Optimal size m = -n ln p / (ln 2)^2, so n=1000 and p=0.01 give about 9585.1, rounded up
        // to 9586 bits. It is capped at int.MaxValue because BitArray takes an int length.
        var bitCount = (long)Math.Ceiling(-expectedElementCount * Math.Log(falsePositiveRate) / (Math.Log(2) * Math.Log(2)));
        if (bitCount > int.MaxValue)
            bitCount = int.MaxValue;
        _bits = new BitArray((int)bitCount);
        // Hash count k = (m/n) ln 2, so the example gives round(6.64) = 7, clamped to the range 1
        // to 30.
        _hashCount = Math.Max(1, Math.Min(30, (int)Math.Round(((double)bitCount / expectedElementCount) * Math.Log(2))));
        _hash = hash ?? throw new ArgumentNullException(nameof(hash));
    }

    public long BitCount => _bits.Length;
    public int HashCount => _hashCount;

    public void Add(T item)
    {
        if (item is null) throw new ArgumentNullException(nameof(item));
        var (h1, h2) = _hash(item);
        for (int i = 0; i < _hashCount; i++)
        {
            // Double hashing h1 + i·h2, where overflow wraps in the default unchecked context and
            // the ulong modulo keeps the index within the array.
            var combined = (ulong)((long)h1 + (i * (long)h2));
            var index = (int)(combined % (ulong)_bits.Length);
            _bits[index] = true;
        }
    }

    public bool MightContain(T item)
    {
        if (item is null) throw new ArgumentNullException(nameof(item));
        var (h1, h2) = _hash(item);
        for (int i = 0; i < _hashCount; i++)
        {
            var combined = (ulong)((long)h1 + (i * (long)h2));
            var index = (int)(combined % (ulong)_bits.Length);
            if (!_bits[index]) return false;
        }
        return true;
    }

    public static BloomFilter<string> ForStrings(long expectedElementCount, double falsePositiveRate)
    {
        // Hashes strings with 128-bit Murmur3 and seed 0, whose two 64-bit halves serve as h1 and
        // h2.
        return new BloomFilter<string>(expectedElementCount, falsePositiveRate,
            static value => HashUtil.Murmur3_128(value, 0ul));
    }
}
