/*
 * Extension helpers for arrays: a null-or-empty test, and a byte copy between two buffers at given
 * offsets.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public static class ArrayExtensions
    {
        public static bool IsNullOrEmpty<T>(this T[] array)
        {
            return ((array == null) || (array.Length == 0));
        }

        public static void FastCopy(this byte[] fromBuffer, int sourceOffset, byte[] toBuffer, int destOffset, int count)
        {
            // Under 100 bytes a plain loop copies element by element; larger counts go to
            // Buffer.BlockCopy, which copies the whole range in one call.
            if (count < 100)
            {
                for (int index = 0; index < count; ++index)
                {
                    toBuffer[destOffset + index] = fromBuffer[sourceOffset + index];
                }
            }
            else
            {
                Buffer.BlockCopy(fromBuffer, sourceOffset, toBuffer, destOffset, count);
            }
        }
    }
}
