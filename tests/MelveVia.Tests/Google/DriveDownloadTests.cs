using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Xunit;

namespace MelveVia.Tests.Google
{
    // A Drive document is downloaded in byte ranges through a stream that can seek back (the
    // resumable Cloud Storage upload repositions it): each chunk starts where it is read from.
    public class DriveDownloadTests
    {
        [Fact]
        public void A_ranged_download_stream_reads_each_chunk_once_and_seeks_back()
        {
            var content = Enumerable.Range(0, 25).Select(i => (byte)i).ToArray();
            var ranges = new List<(long, long)>();
            GetSourceStreamDelegate source = (doc, from, to) =>
            {
                ranges.Add((from, to));
                return new MemoryStream(content, (int)from, (int)(to - from + 1));
            };
            using var stream = new SeekableFileDownloadStream(new InternalDocument(), content.Length, source, chunkSize: 10);

            var buffer = new byte[25];
            var read = 0;
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                Assert.True(n > 0);
                read += n;
            }

            Assert.Equal(content, buffer);
            Assert.Equal(new[] { (0L, 9L), (10L, 19L), (20L, 24L) }, ranges);
            Assert.Equal(0, stream.Read(buffer, 0, 1));

            stream.Seek(-13, SeekOrigin.End);
            Assert.Equal(1, stream.Read(buffer, 0, 1));
            Assert.Equal(12, buffer[0]);
            Assert.Equal((12L, 21L), ranges.Last());
            Assert.Throws<IOException>(() => stream.Seek(-1, SeekOrigin.Begin));
        }
    }
}
