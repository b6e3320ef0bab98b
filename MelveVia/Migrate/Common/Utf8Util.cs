/*
 * Checks whether a byte array is well-formed UTF-8 by walking it one encoded character at a time.
 * CheckUtf8 returns the length of the sequence that starts at an index. It returns -1 when the
 * lead byte, a continuation byte or the remaining length is wrong. IsUtf8 advances by each
 * returned length and fails on the first -1, so an empty array passes.
 */
using System.Runtime.CompilerServices;

namespace MelveVia.Migrate.Common;

public class Utf8Util
{
    public static bool IsUtf8(byte[] bytes)
    {
        long i = 0;
        while (i < bytes.Length)
        {
            var sequenceLength = CheckUtf8(bytes, i);
            if (sequenceLength == -1)
            {
                return false;
            }

            i += sequenceLength;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int CheckUtf8(byte[] bytes, long i)
    {
        if (i > bytes.Length - 1)
        {
            return -1;
        }

        // Bytes 0-127 are single-byte ASCII characters.
        if (bytes[i] <= 127)
        {
            return 1;
        }

        // Each length check sits just before the leads that need that many bytes, so a sequence
        // cut short at the end fails. For example, a final 195 with nothing after it returns -1
        // here.
        if (i + 1 > bytes.Length - 1)
        {
            return -1;
        }

        // Leads 194-223 start two-byte sequences. 192 and 193 are left out because they could only
        // give overlong encodings of ASCII.
        if (bytes[i] >= 194 && bytes[i] <= 223)
        {
            if (bytes[i + 1] >= 128 && bytes[i + 1] <= 191)
            {
                return 2;
            }

            return -1;
        }

        if (i + 2 > bytes.Length - 1)
        {
            return -1;
        }

        // After lead 224, the second byte must be 160-191, which rejects overlong three-byte
        // forms. After lead 237, it must be 128-159, which keeps out the surrogate range.
        if (bytes[i] == 224)
        {
            if (bytes[i + 1] >= 160 && bytes[i + 1] <= 191 && bytes[i + 2] >= 128 && bytes[i + 2] <= 191)
            {
                return 3;
            }

            return -1;
        }

        if (bytes[i] == 237)
        {
            if (bytes[i + 1] >= 128 && bytes[i + 1] <= 159 && bytes[i + 2] >= 128 && bytes[i + 2] <= 191)
            {
                return 3;
            }

            return -1;
        }

        if (bytes[i] is >= 225 and <= 236 or >= 238 and <= 239 && bytes[i + 1] >= 128 && bytes[i + 1] <= 191 &&
            bytes[i + 2] >= 128 && bytes[i + 2] <= 191)
        {
            return 3;
        }

        if (i + 3 > bytes.Length - 1)
        {
            return -1;
        }

        // After lead 240, the second byte must be 144-191, which rejects overlong four-byte forms.
        if (bytes[i] == 240)
        {
            if (bytes[i + 1] >= 144 && bytes[i + 1] <= 191 && bytes[i + 2] >= 128 && bytes[i + 2] <= 191 &&
                bytes[i + 3] >= 128 && bytes[i + 3] <= 191)
            {
                return 4;
            }

            return -1;
        }

        if ((bytes[i] == 244 || bytes[i] is >= 241 and <= 243) && bytes[i + 1] >= 128 && bytes[i + 1] <= 191 &&
            bytes[i + 2] >= 128 && bytes[i + 2] <= 191 && bytes[i + 3] >= 128 && bytes[i + 3] <= 191)
        {
            return 4;
        }

        // Leads not matched above, namely 128-193 and 245-255, yield -1, either here or at an
        // earlier length check.
        return -1;
    }
}
