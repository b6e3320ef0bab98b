/*
 * Byte-array search and prefix tests on raw bytes. They find a byte or a byte sequence from an
 * offset, and check whether the bytes at an offset start with a given sequence, optionally
 * ignoring ASCII case.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Returns the position relative to offset, not to the array start, or -1 when the byte is
        /// not found. For {1, 2, 3}, value 3 and offset 1, it returns 1.
        /// </summary>
        public static int IndexOf(this byte[] array, byte value, int offset = 0)
        {
            if (array == null || array.Length == 0)
            {
                return -1;
            }
            if ((array.Length - offset) < 1)
            {
                return -1;
            }
            for (int i = offset; i < array.Length; ++i)
            {
                if (array[i] == value)
                {
                    return i - offset;
                }
            }
            return -1;
        }

        public static int IndexOf(this byte[] array, byte[] searchBytes, int offset = 0)
        {
            if (array == null || array.Length == 0 || searchBytes == null || searchBytes.Length == 0)
            {
                return -1;
            }
            if ((array.Length - offset) < searchBytes.Length)
            {
                return -1;
            }
            int matchIndex = 0;
            for (int i = offset; i < array.Length; ++i)
            {
                byte currentByte = array[i];
                if (searchBytes[matchIndex] != currentByte)
                {
                    // On a mismatch, i steps back to where the partial match began, and the loop's
                    // ++i then retries from the next position. Example: searching "ab" in "aab"
                    // fails at index 1, resumes at 1, and returns 1.
                    i -= matchIndex;
                    matchIndex = 0;
                    continue;
                }

                if (matchIndex == (searchBytes.Length - 1))
                {
                    // As in the single-byte overload, the result is measured from offset.
                    return i - matchIndex - offset;
                }
                ++matchIndex;
            }
            return -1;
        }

        public static bool IsNullOrEmpty(this byte[] array)
        {
            return array == null || array.Length == 0;
        }

        /// <summary>
        /// Only the three IgnoreCase comparison values turn on case folding, and all three fold the
        /// same way: ASCII letters only, with no culture rules.
        /// </summary>
        public static bool AsciiBytesStartsWith(this byte[] lineBytes, int offset, int count, byte[] matchBytes, StringComparison comparison = StringComparison.Ordinal)
        {
            bool ignoreCase = false;
            switch (comparison)
            {
                case StringComparison.CurrentCultureIgnoreCase:
                case StringComparison.InvariantCultureIgnoreCase:
                case StringComparison.OrdinalIgnoreCase:
                    ignoreCase = true;
                    break;
            }
            if (lineBytes == null || lineBytes.Length == 0 || matchBytes == null || matchBytes.Length == 0)
            {
                return false;
            }
            // count bounds the line being tested, so a line shorter than the pattern cannot start
            // with it.
            if (count < matchBytes.Length)
            {
                return false;
            }
            if ((lineBytes.Length - offset) < matchBytes.Length)
            {
                return false;
            }
            for (int i = 0; i < matchBytes.Length; ++i)
            {
                byte matchChar = matchBytes[i];
                byte lineChar = lineBytes[offset + i];
                if (ignoreCase)
                {
                    matchChar = ByteArrayExtensions.ToUpperAscii(matchChar);
                    lineChar = ByteArrayExtensions.ToUpperAscii(lineChar);
                }
                if (matchChar != lineChar)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Bytes 97 to 122 are the lowercase ASCII letters; subtracting 32 gives the uppercase
        /// ones, and all other bytes pass through unchanged.
        /// </summary>
        static byte ToUpperAscii(byte ch)
        {
            if (ch > 96 && ch < 123)
            {
                ch = (byte)(ch - 32);
            }
            return ch;
        }

        /// <summary>
        /// Exact byte-for-byte variant of AsciiBytesStartsWith, with the same length checks.
        /// </summary>
        public static bool StartsWith(this byte[] lineBytes, int offset, int count, byte[] matchBytes)
        {

            if (lineBytes == null || lineBytes.Length == 0 || matchBytes == null || matchBytes.Length == 0)
            {
                return false;
            }
            if (count < matchBytes.Length)
            {
                return false;
            }
            if ((lineBytes.Length - offset) < matchBytes.Length)
            {
                return false;
            }
            for (int i = 0; i < matchBytes.Length; ++i)
            {
                byte matchChar = matchBytes[i];
                byte lineChar = lineBytes[offset + i];
                if (matchChar != lineChar)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
