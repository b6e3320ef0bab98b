/*
 * Buffers data in memory and computes two digests of it on request, one for a source hash type and
 * one for a destination hash type. QuickXor digests are formatted as Base64 and all other types
 * through StringUtil.ByteArrayToString. Each property read creates a new algorithm and hashes the
 * whole buffer. The value therefore reflects the buffer at the moment of the read, and the
 * properties can be read any number of times.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Common
{
    public class HashedMemoryStreamWrapper : IHashedStream
    {
        private readonly FileHashType _sourceHashType;
        private readonly FileHashType _destinationHashType;

        private HashConversion _sourceConversion = HashConversion.ToStringBytes;
        private HashConversion _destinationConversion = HashConversion.ToStringBytes;
        private Stream _stream = null!;

        public HashedMemoryStreamWrapper(FileHashType sourceType, FileHashType destinationType)
        {
            // Only QuickXor switches to Base64 output; every other type keeps the ToStringBytes
            // default set on the field.
            if (sourceType == FileHashType.QuickXor)
            {
                _sourceConversion = HashConversion.Base64;
            }

            if (destinationType == FileHashType.QuickXor)
            {
                _destinationConversion = HashConversion.Base64;
            }

            _sourceHashType = sourceType;
            _destinationHashType = destinationType;
            Stream = new MemoryStream();
        }

        public Stream Stream
        {
            get => _stream;
            private set => _stream = value;
        }

        public string SourceHash
        {
            get
            {
                // The algorithm is disposed as soon as the string is built. If the factory returns
                // null, the property yields an empty string.
                using var sourceHash = FileHashTypeFactory.GetInitializedHashAlgorithm(_sourceHashType);
                return GetHashString(sourceHash, _sourceConversion);
            }
        }

        public string DestinationHash
        {
            get
            {
                using var destHash = FileHashTypeFactory.GetInitializedHashAlgorithm(_destinationHashType);
                return GetHashString(destHash, _destinationConversion);
            }
        }

        private string GetHashString(HashAlgorithm? hasher, HashConversion conversion)
        {
            if (hasher == null) return string.Empty;
            // ReSharper disable once PossibleNullReferenceException
            var hash = hasher.ComputeHash(((MemoryStream)Stream).GetBuffer(), 0, (int)Stream.Length);

            if (conversion == HashConversion.Base64)
            {
                return Convert.ToBase64String(hash);
            }

            return StringUtil.ByteArrayToString(hash);
        }
    }
}
