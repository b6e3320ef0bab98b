/*
 * Stream helpers that Base64-encode one stream into another in fixed chunks, fill a buffer by
 * reading repeatedly, copy between streams with overlapped reads and writes, and copy a stream
 * into a byte array. The Base64 writer uses FillBufferFromStream for each chunk it reads.
 */
using System;
using System.IO;
namespace MelveVia.Migrate.Common;
public static class StreamExtensions
{
    public static void WriteAsAsciiBase64(this Stream toStream, Stream fromStream)
    {
        // 3072 is a multiple of three, so each full chunk encodes to whole Base64 groups with no
        // padding, and only the last chunk can be padded.
        const int BufferSize = 1024 * 3;
        long pos = fromStream.Position;
        int encodedBytes = 0;
        byte[] inArray = new byte[EncodeBase.CalculateEncodedLength(BufferSize)];
        byte[] inData = new byte[BufferSize];
        // The count starts at the current position, not zero: with Length 7000 and Position 0, two
        // full chunks are read (pos 0, 3072), pos 6144 fails the test, and 856 bytes remain.
        while (pos <= fromStream.Length - BufferSize)
        {
            fromStream.FillBufferFromStream(inData, 0);
            encodedBytes = Base64.EncodeAsciiBytes(inData, inArray);
            toStream.Write(inArray, 0, encodedBytes);
            pos += BufferSize;
        }
        // If the data is an exact multiple of the chunk size, this array has zero length.
        inData = new byte[fromStream.Length - pos];
        fromStream.FillBufferFromStream(inData, 0);
        encodedBytes = Base64.EncodeAsciiBytes(inData, inArray);
        toStream.Write(inArray, 0, encodedBytes);
    }
    /// <summary>
    /// Filling buffer from stream.
    /// </summary>
    /// <returns>Number of bytes read</returns>
    /// <remarks>IMPORTANT, DANGEROUSLY, BUFFER DOESN'T RESET! It rewrite existed date</remarks>
    public static int FillBufferFromStream(this Stream stream, byte[] buffer, int bufferPos = 0)
    {
        var totalReading = 0;
        var bytesRemainsToRead = buffer.Length - bufferPos;
        var remainsToReadEx = bytesRemainsToRead;
        // The loop stops early and returns a smaller count when Read returns 0 at end of stream,
        // so buffer bytes past that count are left as they were.
        while (remainsToReadEx > 0)
        {
            var read = stream.Read(buffer, bufferPos, remainsToReadEx);
            if (read == 0) return totalReading;
            bufferPos += read;
            totalReading += read;
            remainsToReadEx = bytesRemainsToRead - totalReading;
        }
        return totalReading;
    }
    public static void CopyToEx(this Stream input, Stream output, int bufferSize = 81920)
    {
        int buffRead = 0;
        byte[] buffInst1 = new byte[bufferSize];
        byte[] buffInst2 = new byte[bufferSize];
        byte[][] buffArray = { buffInst1, buffInst2 };
        // Two buffers alternate: the next read fills one while the other is being written, and
        // each earlier write is ended before a new one starts.
        var result = input.BeginRead(buffInst1, 0, buffInst1.Length, null, null);
        int[] bytesRead = new int[2];
        IAsyncResult async = null;
        for (;;)
        {
            result.AsyncWaitHandle.WaitOne();
            if ((bytesRead[buffRead] = input.EndRead(result)) == 0)
                break;
            if (async != null)
            {
                async.AsyncWaitHandle.WaitOne();
                output.EndWrite(async);
            }
            async = output.BeginWrite(buffArray[buffRead], 0, bytesRead[buffRead], null, null);
            // change buffer to alternate between the two
            buffRead = buffRead == 0 ? 1 : 0;
            // start next read
            result = input.BeginRead(buffArray[buffRead], 0, buffArray[buffRead].Length, null, null);
        }
        // The last write is still pending when the loop exits, so it is ended before Flush.
        if (async != null)
        {
            async.AsyncWaitHandle.WaitOne();
            output.EndWrite(async);
        }
        output.Flush();
    }
    public static byte[] CopyAsByteArray(this Stream input, bool trustLength = false)
    {
        if (input is MemoryStream tmemStm)
        {
            return tmemStm.ToArray();
        }
        else
        {
            // With trustLength the array is sized to input.Length and written in place, so that
            // array is returned directly without a ToArray copy.
            var _ret = new byte[trustLength ? input.Length : 0];
            var memStm = trustLength ? new MemoryStream(_ret) : new MemoryStream();
            tmemStm = memStm;

            using (memStm)
            {
                // Seeking to the start copies the whole stream whatever its position, so the input
                // must be seekable.
                input.Seek( 0, System.IO.SeekOrigin.Begin );

                input.CopyTo(tmemStm);
                return trustLength ? _ret : tmemStm.ToArray();
            }
        }
    }
}
