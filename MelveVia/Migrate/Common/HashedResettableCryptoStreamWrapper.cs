/*
 * Presents a ResettableCryptoStream over a backing file as an IHashedStream. For the source and
 * destination hash types separately, it decides whether the digest string is Base64 (QuickXor) or
 * the default conversion. Both hash properties delegate to the stream, which computes the digests,
 * and pass it the chosen conversion.
 */
using System.IO;

namespace MelveVia.Migrate.Common
{
    public class HashedResettableCryptoStreamWrapper : IHashedStream
    {
        private Stream _stream = null!;
        private HashConversion _sourceConversion = HashConversion.ToStringBytes;
        private HashConversion _destConversion = HashConversion.ToStringBytes;

        public HashedResettableCryptoStreamWrapper(string filePath, FileHashType sourceType, FileHashType destinationType)
        {
            if (sourceType == FileHashType.QuickXor)
            {
                _sourceConversion = HashConversion.Base64;
            }

            if (destinationType == FileHashType.QuickXor)
            {
                _destConversion = HashConversion.Base64;
            }

            Stream = new ResettableCryptoStream(filePath, sourceType, destinationType,
                BackingFileOperation.Delete);
        }

        public Stream Stream
        {
            get => _stream;
            private set => _stream = value;
        }

        /// <summary>
        /// The cast holds because the private setter only ever receives the ResettableCryptoStream
        /// built in the constructor.
        /// </summary>
        public string SourceHash => ((ResettableCryptoStream)Stream).GetSourceHash(_sourceConversion);

        public string DestinationHash => ((ResettableCryptoStream)Stream).GetDestinationHash(_destConversion);
    }
}
