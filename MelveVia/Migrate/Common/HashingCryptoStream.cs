/*
 * Writes bytes to a newly created file and feeds the same bytes, in write order, to an optional
 * hash algorithm; GetHash finalises that hash and returns it. ToArray copies the file's bytes from
 * the current position into a new array. Dispose closes the stream and the hasher, always tries to
 * delete the file, and marks the instance disposed, after which ToArray returns null.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Common
{
    public class HashingCryptoStream : Stream
    {
        private readonly string _fileName;
        private readonly Stream _fileStream;
        private readonly HashAlgorithm? _hasher;
        private bool _disposed;

        public HashingCryptoStream(string fileName, FileHashType hashType = FileHashType.None)
        {
            _fileName = fileName;
            // ReSharper disable once UseAwaitUsing
            _fileStream = File.Create(fileName); //The fileName shouldn't be coming from the user
            _hasher = FileHashTypeFactory.GetInitializedHashAlgorithm(hashType);
        }

        public byte[]? ToArray()
        {
            // Returns null once Dispose has completed, instead of reading from a closed stream.
            if (_fileStream == null || _disposed) return null;
            using var ms = new MemoryStream();
            // CopyTo reads from the current Position to the end. To get the whole file, set
            // Position to 0 first; after the copy, the position is at the end.
            _fileStream.CopyTo(ms);
            return ms.ToArray();
        }

        public string GetHash()
        {
            if (_hasher == null) return string.Empty;

            // Closes the running hash over everything passed to Write; Hash is only populated
            // after this call.
            _hasher.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            return StringUtil.ByteArrayToString(_hasher.Hash!);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _fileStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Bytes are hashed in the order they are written. Overwriting after a seek does not
            // remove earlier bytes from the digest.
            _hasher?.TransformBlock(buffer, offset, count, null, 0);
            // ReSharper disable once PossibleNullReferenceException
            _fileStream.Write(buffer, offset, count);
        }

        public override bool CanRead => _fileStream.CanRead;
        public override bool CanSeek => _fileStream.CanSeek;
        public override bool CanWrite => _fileStream.CanWrite;
        public override long Length => _fileStream.Length;

        public override long Position
        {
            get => _fileStream.Position;
            set => _fileStream.Position = value;
        }

        public override void Flush()
        {
            _fileStream?.Flush();
        }

        public override void SetLength(long value)
        {
            _fileStream?.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _fileStream.Seek(offset, origin);
        }

        protected override void Dispose(bool disposing)
        {
            _fileStream?.Dispose();
            _hasher?.Dispose();
            base.Dispose(disposing);
            // The delete runs after the stream is closed, so this class holds no handle on the
            // file. Only FileNotFoundException is swallowed. Any other exception from File.Delete
            // propagates and leaves _disposed false.
            try
            {
                File.Delete(_fileName);
            }
            catch (FileNotFoundException)
            {
            }

            _disposed = true;
        }
    }
}
