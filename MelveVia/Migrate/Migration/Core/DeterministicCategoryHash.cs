using System;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Provides deterministic category hashing that is consistent across all runs and processes.
	/// Uses the FNV-1a 32-bit hash algorithm on the normalized category name, reduced modulo the
	/// bucket count, to produce a 1-based table suffix number (1..bucketCount).
	/// </summary>
	public static class DeterministicCategoryHash
	{
		/// <summary>
		/// Computes a deterministic bucket number (1-based) for the given category name.
		/// The name is normalized with <see cref="string.ToUpperInvariant"/> so that all
		/// comparisons are case-insensitive. An empty or null name is always assigned to bucket 1.
		/// </summary>
		/// <param name="categoryName">Raw category name (may be null or empty).</param>
		/// <param name="bucketCount">Total number of buckets; must be &gt;= 1.</param>
		/// <returns>A 1-based bucket number in the range [1, <paramref name="bucketCount"/>].</returns>
		public static int GetBucket(string categoryName, int bucketCount)
		{
			// A zero bucket count would make the modulo below divide by zero.
			if (bucketCount <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(bucketCount), bucketCount, "Bucket count must be greater than zero.");
			}

			if (string.IsNullOrEmpty(categoryName))
			{
				return 1;
			}

			// FNV-1a 32-bit hash
			const uint fnvOffsetBasis = 2166136261u;
			const uint fnvPrime = 16777619u;

			uint hash = fnvOffsetBasis;
			// Upper-casing first makes names differing only by case share a bucket, e.g. "work"
			// and "WORK".
			string normalized = categoryName.ToUpperInvariant();
			for (int i = 0; i < normalized.Length; i++)
			{
				char c = normalized[i];
				// XOR the character first, then multiply — FNV-1a order
				hash ^= c;
				hash *= fnvPrime;
			}

			// Map 32-bit unsigned hash to a 1-based bucket number
			return (int)(hash % (uint)bucketCount) + 1;
		}
	}
}
