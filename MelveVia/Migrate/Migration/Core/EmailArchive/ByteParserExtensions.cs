/*
 * Reads and compares raw bytes for the mail archive parsers. ReadLineOfBytes pulls one line from a
 * stream into a reusable buffer, using IsLineBreak to spot the break sequence at its tail. The
 * StartsWith overloads test prefixes, with one form skipping repeated leading quote markers, and
 * TrimStart cuts a prefix.
 */
using System;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.EmailArchive;

/// <summary>
///     Byte Parser Extensions
/// </summary>
public static class ByteParserExtensions
{
    /// <summary>
    /// Returns the line length including the break bytes, the length of a final unterminated line,
    /// or -1 only when the stream is already at its end; e.g. "ab\r\n" with break {13,10} returns
    /// 4.
    /// </summary>
    public static long ReadLineOfBytes(this Stream fromStream, byte[] lineBreak, MemoryStream toStream)
    {
        // The caller's buffer is reused, so it is emptied before each line.
        toStream.SetLength(0);

        var byteRead = fromStream.ReadByte();

        while (byteRead != -1)
        {
            toStream.WriteByte((byte)byteRead);

            // Checking the last break byte first avoids scanning the tail on most bytes.
            if (byteRead == lineBreak.Last() && IsLineBreak(toStream, lineBreak))
            {
                return toStream.Length;
            }

            byteRead = fromStream.ReadByte();
        }

        if (byteRead == -1 && toStream.Length == 0)
        {
            return -1;
        }

        return toStream.Length;
    }

    private static bool IsLineBreak(MemoryStream toStream, byte[] lineBreak)
    {
        if (toStream.Length < lineBreak.Length)
        {
            return false;
        }

        // Verify whether we found a line break
        var index = lineBreak.Length;

        while (index > 0)
        {
            // GetBuffer reads the underlying array without copying; Length bounds the valid part.
            if (toStream.GetBuffer()[toStream.Length - index] != lineBreak[lineBreak.Length - index])
            {
                return false;
            }

            index--;
        }

        return true;
    }

    public static bool StartsWith(this byte[] arr, byte[] bytes, int offset = 0)
    {
        if (arr == null || arr.Length == 0)
        {
            return false;
        }

        // An empty bytes array matches any non-empty arr.
        if (arr.Length - offset < bytes.Length)
        {
            return false;
        }

        foreach (var b in bytes)
        {
            if (arr[offset++] != b)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Skips one or more leading copies of quote, then checks bytes; e.g. quote "&gt;" and bytes
    /// "From " match "&gt;&gt;From " at offset 2.
    /// </summary>
    public static bool StartsWith(this byte[] arr, byte[] quote, byte[] bytes)
    {
        if (arr == null || arr.Length == 0)
        {
            return false;
        }

        if (arr.Length < quote.Length + bytes.Length)
        {
            return false;
        }

        if (StartsWith(arr, quote) == false)
        {
            return false;
        }

        var offset = 0;

        do
        {
            offset += quote.Length;
        }
        while (StartsWith(arr, quote, offset));

        return StartsWith(arr, bytes, offset);
    }

    public static byte[] TrimStart(this byte[] line, int trimLength)
    {
        if (trimLength > line.Length)
        {
            // Returns the same array instance, not a copy, when trimLength is too large.
            return line;
        }

        var result = new byte[line.Length - trimLength];

        Array.Copy(line, trimLength, result, 0, line.Length - trimLength);

        return result;
    }
}
