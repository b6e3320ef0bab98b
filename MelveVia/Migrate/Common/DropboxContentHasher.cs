/*
 * Computes the Dropbox content hash as a HashAlgorithm, so ComputeHash or TransformBlock calls
 * feed HashCore. HashCore streams bytes into `_blockHasher` and hands each finished block's
 * SHA-256 to `_overallHasher`. HashFinal closes any partial block, finishes the overall hash and
 * resets both hashers for the next use.
 */
using System;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// The Dropbox content hash: the data is cut into 4 MiB blocks, each block is hashed with
    /// SHA-256, and the result is the SHA-256 of those block hashes put one after another.
    /// </summary>
    public class DropboxContentHasher : HashAlgorithm
    {
        public const int BLOCK_SIZE = 4 * 1024 * 1024;

        private readonly SHA256 _overallHasher = SHA256.Create();
        private readonly SHA256 _blockHasher = SHA256.Create();
        /// <summary>
        /// Counts the bytes already in the current block, from 0 up to BLOCK_SIZE.
        /// </summary>
        private int _blockPosition;

        public DropboxContentHasher()
        {
            HashSizeValue = 256;
        }

        public static new DropboxContentHasher Create()
        {
            return new DropboxContentHasher();
        }

        public override void Initialize()
        {
            _overallHasher.Initialize();
            _blockHasher.Initialize();
            _blockPosition = 0;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            int offset = ibStart;
            int end = ibStart + cbSize;
            while (offset < end)
            {
                // A full block is closed only when more bytes arrive or at HashFinal, so exactly 4
                // MiB of input yields one block hash, not an extra empty one. For example, 10 MiB
                // gives blocks of 4, 4 and 2 MiB, so three 32-byte block hashes go into the
                // overall hash.
                if (_blockPosition == BLOCK_SIZE)
                {
                    FinishBlock();
                }

                // The chunk never crosses a block boundary, so one input array can fill several
                // blocks in turn.
                int count = Math.Min(end - offset, BLOCK_SIZE - _blockPosition);
                _blockHasher.TransformBlock(array, offset, count, null, 0);
                _blockPosition += count;
                offset += count;
            }
        }

        protected override byte[] HashFinal()
        {
            // For empty input no block hash is added, and the result is the SHA-256 of no bytes.
            if (_blockPosition > 0)
            {
                FinishBlock();
            }

            _overallHasher.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            byte[] hash = _overallHasher.Hash;
            // The hash array is read before the reset, so the same instance can start a new
            // computation cleanly.
            Initialize();
            return hash;
        }

        private void FinishBlock()
        {
            _blockHasher.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            byte[] blockHash = _blockHasher.Hash;
            _overallHasher.TransformBlock(blockHash, 0, blockHash.Length, null, 0);
            _blockHasher.Initialize();
            _blockPosition = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _overallHasher.Dispose();
                _blockHasher.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
