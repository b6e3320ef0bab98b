/*
 * Writes bytes to a newly created file and feeds the same bytes, in write order, to an optional
 * hash algorithm, so that a digest of everything written can be read once writing is done. Reads,
 * seeks, length and position pass straight to the file stream and never touch the hash. GetHash
 * finalises the hash, so call it after the last Write. Dispose closes the file and the hasher,
 * then deletes the file when the constructor asked for that.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Common
{
    public class HashedFileStream : Stream
    {
        private readonly HashAlgorithm? _hasher;
        private readonly string _fileName;
        private readonly Stream _fileStream;
        private readonly bool _deleteFileOnDispose;

        public HashedFileStream(string filePath, FileHashType hashType = FileHashType.None, bool deleteFileOnDispose = false)
        {
            ThrowIf.Argument.IsEmpty(filePath);
            _fileName = filePath;
            _deleteFileOnDispose = deleteFileOnDispose;
            // File.Create truncates any existing file at this path or creates a new one, so
            // earlier contents at the path are lost.
            _fileStream = File.Create(filePath); //The filePath shouldn't be coming from the user
            // When the factory returns null, writes go only to the file and GetHash returns an
            // empty string.
            _hasher = FileHashTypeFactory.GetInitializedHashAlgorithm(hashType);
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

        public string GetHash()
        {
            if (_hasher == null) return string.Empty;

            // Finalising with an empty block closes the running hash over every block passed to
            // TransformBlock; Hash is only populated after this call.
            _hasher.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            return StringUtil.ByteArrayToString(_hasher.Hash!);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Bytes are hashed as they are written. Seeking back and overwriting does not take
            // earlier bytes out of the digest, so the digest follows the sequence of writes, which
            // can differ from the final file contents.
            _hasher?.TransformBlock(buffer, offset, count, null, 0);
            _fileStream.Write(buffer, offset, count);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _fileStream.Read(buffer, offset, count);
        }

        public override void Flush()
        {
            _fileStream.Flush();
        }

        public override void SetLength(long value)
        {
            _fileStream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _fileStream.Seek(offset, origin);
        }

        protected override void Dispose(bool disposing)
        {
            _fileStream?.Dispose();
            _hasher?.Dispose();
            // The file is deleted only after its stream has been disposed, so no open handle from
            // this class remains on it.
            if (_deleteFileOnDispose && File.Exists(_fileName))
            {
                File.Delete(_fileName);
            }
            base.Dispose(disposing);
        }
    }
}
