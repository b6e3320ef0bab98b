namespace MelveVia.Migrate.Common;

using System;
using System.IO;

public class StreamUtils
{
    /// <summary>
    /// Copies into the caller's preallocated array. The MemoryStream is non-resizable, so input
    /// longer than content.Length throws.
    /// </summary>
    public static void CopyStreamToFixedSizeByteArray(Stream stream, ref byte[] content, int retryCount = 0)
    {
        if (content.IsNullOrEmpty())
        {
            throw new ArgumentException("content is null or empty");
        }

        using var ms = new MemoryStream(content, 0, content.Length, true, true);

        while (true)
        {
            try
            {
                stream.CopyTo(ms);

                content = ms.GetBuffer();

                break;
            }
            catch
            {
                // Retries on any exception until the counter passes 5. A stream that has already
                // been partly read is not rewound: the next attempt goes on writing where the
                // copied bytes end.
                if (++retryCount > 5)
                {
                    throw;
                }
            }
        }
    }
}
