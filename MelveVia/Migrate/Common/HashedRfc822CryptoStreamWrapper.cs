/*
 * Presents an Rfc822CryptoStream over a backing file as an IHashedStream. As in the resettable
 * wrapper, QuickXor digests are formatted as Base64 and other types with the default conversion.
 * The hash properties cast the stream to ResettableCryptoStream, so they work only while
 * Rfc822CryptoStream derives from that type.
 */
using System.IO;

namespace MelveVia.Migrate.Common
{
    public class
        HashedRfc822CryptoStreamWrapper : IHashedStream
    {
        private HashConversion _sourceConversion = HashConversion.ToStringBytes;
        private HashConversion _destConversion = HashConversion.ToStringBytes;
        private Stream _stream = null!;

        public HashedRfc822CryptoStreamWrapper(string filePath, FileHashType sourceType, FileHashType destinationType,
            bool modifyMessageIds)
        {
            if (sourceType == FileHashType.QuickXor)
            {
                _sourceConversion = HashConversion.Base64;
            }

            if (destinationType == FileHashType.QuickXor)
            {
                _destConversion = HashConversion.Base64;
            }

            // modifyMessageIds comes from the caller; the last two boolean arguments are always
            // false here.
            Stream = new Rfc822CryptoStream(filePath, sourceType, destinationType, BackingFileOperation.Delete,
                modifyMessageIds, false, false);
        }

        public Stream Stream
        {
            get => _stream;
            private set => _stream = value;
        }

        public string SourceHash => ((ResettableCryptoStream)Stream).GetSourceHash(_sourceConversion);

        public string DestinationHash => ((ResettableCryptoStream)Stream).GetDestinationHash(_destConversion);
    }
}
