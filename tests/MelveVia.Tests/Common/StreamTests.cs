/*
 * Exercises the stream helpers that stage content in temp files. The covered helpers are an
 * encrypted backing file read back with its key, IV and random block, an RFC 822 stream that
 * parses headers while written in small pieces, a wrapper that adds a Message-ID during download,
 * a fixed-array copy that resumes after a failed read, and string encryption of secrets. Hashes
 * are checked against the framework's MD5 or SHA-1 of the plaintext written, not of the encrypted
 * file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelveVia.Migrate.Common;
using Xunit;

namespace MelveVia.Tests.Common
{
    // Mail and file content is staged in encrypted temp files whose hashes are compared with the
    // source's, and stored secrets are kept encrypted.
    public class StreamTests
    {
        [Fact]
        public void Encrypted_backing_file_reads_back_with_the_stored_key_and_hashes_the_plaintext()
        {
            string file = Path.GetTempFileName();
            byte[] content = Encoding.UTF8.GetBytes(new string('x', 5000) + "end");
            byte[] key, iv;
            int block;
            string hash;
            using (var stream = new ResettableCryptoStream(file, FileHashType.MD5, FileHashType.None, BackingFileOperation.Persist))
            {
                // Writing a clone keeps content untouched for the later comparisons, whatever the
                // stream does with the buffer it is given.
                stream.Write((byte[])content.Clone(), 0, content.Length);
                // The key, IV and random block are read before disposal, because the reader below
                // needs all three to decrypt the file.
                key = stream.Aes.Key;
                iv = stream.Aes.IV;
                block = stream.RandomBlock;
                hash = stream.GetSourceHash();
            }

            // The bytes on disk differ from the plaintext, so the file was stored encrypted.
            Assert.NotEqual(content, File.ReadAllBytes(file));
            // The comparison ignores case, since only the hex digits have to match.
            Assert.Equal(Convert.ToHexString(MD5.HashData(content)), hash, ignoreCase: true);
            // The writer used Persist so the file survives its disposal. The reader uses Delete,
            // and the final assert checks that the file is gone.
            using (var reader = new ResettableCryptoStream(file, ResettableCryptoStream.GetAes(key, iv), block, BackingFileOperation.Delete))
            {
                Assert.Equal(content, reader.CopyAsByteArray());
            }

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void Rfc822_stream_collects_top_level_headers_and_attachments_and_completes_on_CompleteWrite()
        {
            string file = Path.GetTempFileName();
            // The Subject is an encoded word folded onto a second line. The first body part holds
            // a line that looks like a header, and the second part is an attachment.
            string message = "Subject: =?utf-8?B?SGVsbG8=?=\r\n world\r\nMessage-ID: <1@x>\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n" +
                             "--b\r\nContent-Type: text/plain\r\n\r\nSubject: not a header\r\n--b\r\nContent-Disposition: attachment; filename=a.txt\r\n\r\nzz\r\n--b--";
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            var stream = new Rfc822CryptoStream(file, FileHashType.Md5, FileHashType.SHA1, BackingFileOperation.Delete);

            // Seven-byte writes split header lines and boundaries across calls, so the parsing has
            // to carry its state from one Write to the next.
            for (int i = 0; i < bytes.Length; i += 7)
            {
                stream.Write(bytes, i, Math.Min(7, bytes.Length - i));
            }
            // The headers, attachment flag, length and hashes are read only after CompleteWrite.
            stream.CompleteWrite();

            // The encoded word decodes to Hello, and the folded line joins with a space.
            // Assert.Single shows the Subject line in the body part was not taken as a header.
            Assert.Equal("Hello world", Header(stream, "subject"));
            // Header names match regardless of case, so the Message-ID header is found as
            // Message-Id.
            Assert.Equal("<1@x>", Header(stream, "Message-Id"));
            Assert.True(stream.HasAttachments);
            // The length is the sum of all the seven-byte pieces, the whole message.
            Assert.Equal(bytes.Length, stream.Length);
            Assert.Equal(Convert.ToHexString(MD5.HashData(bytes)), stream.GetSourceHash(), ignoreCase: true);
            // The destination hash is SHA1, as given to the constructor, and is requested as hex.
            Assert.Equal(Convert.ToHexString(SHA1.HashData(bytes)), stream.GetDestinationHash(resultType: HashConversion.HashHex), ignoreCase: true);
            stream.Dispose();
            // Disposal with BackingFileOperation.Delete has removed the temp file.
            Assert.False(File.Exists(file));
        }

        private static string Header(Rfc822CryptoStream stream, string name) => Assert.Single(stream.Headers[name]);

        [Fact]
        public void A_stored_message_without_a_Message_ID_is_given_one_made_from_its_headers_as_it_downloads()
        {
            // As the Azure and Amazon sources download a stored message (CloudStorageService's
            // file streams): the id is written before the line that ends the header block.
            byte[] source = Encoding.ASCII.GetBytes("From: a@contoso.com\r\nSubject: Plan\r\n\r\nBody\r\n");
            // These are the same two headers as the source, keyed by name, so AutoGenerateId
            // yields the id the wrapper is expected to insert.
            var headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>
            {
                ["From"] = new() { "a@contoso.com" },
                ["Subject"] = new() { "Plan" },
            };
            // The id goes after the last header and before the blank line, and the body is
            // unchanged.
            string expected = "From: a@contoso.com\r\nSubject: Plan\r\nMessage-ID: <" + MelveVia.Migrate.Migration.Core.MessageIdHelper.AutoGenerateId(headers) + ">\r\n\r\nBody\r\n";

            var (content, sourceHash, destinationHash) = Download(source);

            Assert.Equal(expected, Encoding.ASCII.GetString(content));
            // The source hash is still the stored message's, which the source's checksum is
            // compared with; the destination hash is that of the message as imported.
            Assert.Equal(Convert.ToHexString(SHA1.HashData(source)), sourceHash, ignoreCase: true);
            Assert.Equal(Convert.ToHexString(MD5.HashData(content)), destinationHash, ignoreCase: true);

            // A message that has its id, and content that is no message (compressed data), pass unchanged.
            byte[] withId = Encoding.ASCII.GetBytes("Message-ID: <x@y>\r\nSubject: Plan\r\n\r\nBody\r\n");
            // A message that already has a Message-ID comes back byte for byte.
            Assert.Equal(withId, Download(withId).Content);
            using var packed = new MemoryStream();
            // leaveOpen is true, so packed stays usable after the gzip stream is disposed and has
            // flushed its compressed bytes.
            using (var gzip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                gzip.Write(source);
            }

            Assert.Equal(packed.ToArray(), Download(packed.ToArray()).Content);
        }

        private static (byte[] Content, string SourceHash, string DestinationHash) Download(byte[] data)
        {
            // The source hash is SHA1 and the destination hash MD5, which matches the asserts
            // above.
            var wrapper = new HashedRfc822CryptoStreamWrapper(Path.GetTempFileName(), FileHashType.SHA1, FileHashType.MD5, true);
            var stream = (Rfc822CryptoStream)wrapper.Stream;
            stream.Write((byte[])data.Clone(), 0, data.Length);
            stream.CompleteWrite();
            // The stream is rewound so the copy returns the whole content from its start.
            stream.Seek(0, SeekOrigin.Begin);
            // The bytes and both hashes are taken before Dispose removes the backing file.
            var result = (stream.CopyAsByteArray(true), wrapper.SourceHash, wrapper.DestinationHash);
            stream.Dispose();
            return result;
        }

        [Fact]
        public void A_copy_into_a_fixed_array_that_fails_midway_goes_on_where_it_stopped()
        {
            // As the stub rehydrator copies a message out of its zip entry, a stream that cannot
            // be rewound: a read fails after the first block, and the retry reads on.
            byte[] data = new byte[10_000];
            new Random(5).NextBytes(data);
            byte[] content = new byte[data.Length];

            // content is passed by ref and already sized to the data.
            StreamUtils.CopyStreamToFixedSizeByteArray(new FailingOnceStream(data), ref content);

            Assert.Equal(data, content);
        }

        private sealed class FailingOnceStream(byte[] data) : MemoryStream(data)
        {
            private bool failed;

            /// <summary>
            /// Reporting no seek support rules out rewinding and starting over, so the copy has to
            /// continue from its current position.
            /// </summary>
            public override bool CanSeek => false;

            public override int Read(byte[] buffer, int offset, int count)
            {
                // The failure comes once, on the first read after any bytes were delivered.
                if (Position > 0 && !failed)
                {
                    failed = true;
                    throw new IOException("read failed");
                }

                // Reads are capped at 1000 bytes. The 10,000 bytes need ten successful reads, and
                // the injected failure falls after the first.
                return base.Read(buffer, offset, Math.Min(count, 1000));
            }
        }

        [Fact]
        public void Stored_secrets_decrypt_only_with_their_key()
        {
            string protectedText = StringUtil.EncStr("token-123", "key1" + Guid.Empty);

            Assert.StartsWith(StringUtil.StrEncryptDefaultVersion, protectedText);
            Assert.Equal("token-123", StringUtil.DeStr(protectedText, "key1" + Guid.Empty));
            // A wrong key either fails the padding check or gives other bytes, never the secret.
            string? withOtherKey = null;
            try { withOtherKey = StringUtil.DeStr(protectedText, "key2"); } catch (CryptographicException) { }
            Assert.NotEqual("token-123", withOtherKey);
        }
    }
}
