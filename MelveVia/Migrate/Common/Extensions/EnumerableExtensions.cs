/*
 * Splits a sequence into arrays of at most chunkSize items in one lazy pass, reached through the
 * public ChunkItems wrapper. Each array starts small, doubles as items arrive and is then trimmed
 * to its count. Because the outer loop continues only after a full array, only the last array can
 * be shorter. An empty source yields nothing.
 */
namespace MelveVia.Migrate.Common.Extensions;

public static partial class EnumerableExtensions
{
    public static IEnumerable<T[]> ChunkItems<T>(this IEnumerable<T> items, int chunkSize)
    {
        return Chunk(items, chunkSize);
    }

    private static IEnumerable<T[]> Chunk<T>(IEnumerable<T> items, int chunkSize)
    {
        using IEnumerator<T> e = items.GetEnumerator();

        if (!e.MoveNext())
        {
            yield break;
        }

        // Starting at four slots avoids allocating a huge array for a large chunkSize. For
        // example, chunkSize 10 with 7 items grows the array from 4 to 8 slots, then trims it to
        // 7.
        int length = Math.Min(chunkSize, 4);
        int i;

        do
        {
            T[] batch = new T[length];
            batch[0] = e.Current;
            i = 1;

            if (chunkSize != batch.Length)
            {
                while (i < chunkSize && e.MoveNext())
                {
                    if (i >= batch.Length)
                    {
                        // The doubling is computed as an unsigned long, so a very large array
                        // cannot overflow int before it is capped at chunkSize.
                        length = (int)Math.Min((uint)chunkSize, 2uL * (uint)batch.Length);
                        Array.Resize(ref batch, length);
                    }

                    batch[i] = e.Current;
                    i++;
                }
            }
            else
            {
                T[] array = batch;

                while ((uint)i < (uint)array.Length && e.MoveNext())
                {
                    array[i++] = e.Current;
                }
            }

            if (i != batch.Length)
            {
                Array.Resize(ref batch, i);
            }

            yield return batch;
        }
        while (i >= chunkSize && e.MoveNext());
    }
}
