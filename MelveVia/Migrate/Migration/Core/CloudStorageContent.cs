using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Holds the stream to upload and, when compressed, owns it.
    /// </summary>
    public class CloudStorageContent : IDisposable
    {
        private bool _mIsCompressed;
        private Stream _mContentAsStream;

        /// <summary>
        /// Optimisation / Performance enhancement for Hash Operations
        /// </summary>
        private string _mHash;

        public CloudStorageContent()
        {
            
        }

        /// <summary>
        /// Whether the content stream holds compressed content.
        /// </summary>
        public bool IsCompressed { get => _mIsCompressed; set => _mIsCompressed = value; }
        public Stream ContentAsStream { get => _mContentAsStream; set => _mContentAsStream = value; }
        public string Hash { get => _mHash; set => _mHash = value; }

        /// <summary>
        /// Disposes of the content stream when it was created by compression.
        /// </summary>
        public void Dispose()
        {
            // Only a stream created by compression is disposed here; a passed-through original
            // stays the caller's to dispose.
            if (IsCompressed && ContentAsStream != null)
            {
                //
                // Compressing puts the content into a separate gzip stream,
                // which must be disposed of here
                //
                ContentAsStream.Dispose();
            }
        }
    }
}
