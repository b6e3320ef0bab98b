/*
 * Gzips content for cloud storage into a temp file when the configuration enables compression, and
 * gunzips stored content into a caller's stream. Compression writes through a
 * ResettableCryptoStream with SHA1 hashing and flags the reference metadata as compressed. It
 * returns a CloudStorageContent whose stream is the rewound temp file, which that object's Dispose
 * releases. When compression is off, the input stream is returned unchanged. Once compression or
 * decompression runs, the input stream is disposed whether it succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using MelveVia.Migrate.Migration.Core.Storage;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public class CloudStorageCompressor : ICloudStorageCompressor
    {
        private readonly Configuration _configuration;
        
        private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageCompressor));

        public CloudStorageCompressor(Configuration configuration)
        {
            Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
           
            _configuration = configuration;
        }
        
        /// <summary>
        /// Compress the content if this has been enabled, per central storage system.
        /// NOTE: THIS IS MANAGED BY THE WRITER HOOK.
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="content"></param>
        public CloudStorageContent CompressContentIfRequired(CloudStorageContentReference reference, Stream content)
        {
            Common.ThrowIf.Argument.IsNull(reference, nameof(reference));
            Common.ThrowIf.Argument.IsNull(content, nameof(content));

            var result = new CloudStorageContent { ContentAsStream = content };
            
            if (_configuration.CloudStorageCompressItems)
            {
                ResettableCryptoStream destinationStream = null;

                try
                {
                    destinationStream = new ResettableCryptoStream(GetTempFile(), FileHashType.SHA1,
                        FileHashUtils.GetImportType(_configuration));

                    // leaveOpen keeps the temp stream usable after the gzip stream is disposed,
                    // and disposing the gzip stream is what writes its final block.
                    using (var zipStream = new GZipStream(destinationStream, CompressionLevel.Optimal, leaveOpen: true))
                    {
                        content.CopyTo(zipStream);
                    }

                    // Ensures the status is against the original metadata before the underlying stream is recreated
                    reference.MetaData[MelveVia.Migrate.Common.Constants.COMPRESSED_OBJECT_KEY] = true.ToString();
                    
                    result.IsCompressed = true;

                    result.ContentAsStream = destinationStream;
                    // The hash is read only after the gzip stream has been closed, so it is taken
                    // once all compressed output has been written.
                    result.Hash = destinationStream.GetDestinationHash();

                    // Seek the compressed stream back to the 0th position so it can be read
                    // from the start after this operation
                    result.ContentAsStream.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message);
                    destinationStream?.Dispose();
                    throw;
                }
                finally
                {
                    // The input is disposed on success and on failure alike, so callers must not
                    // reuse it once compression has run.
                    content.Dispose();
                }
            }

            return result;
        }
        public void DecompressContent(string objectName, Stream content, Stream destinationStream)
        {
            Common.ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
            Common.ThrowIf.Argument.IsNull(content, nameof(content));
            Common.ThrowIf.Argument.IsNull(destinationStream, nameof(destinationStream));

            // The stored content must be seekable; it is rewound so that decompression starts at
            // the gzip header whatever its current position.
            content.Seek(0, SeekOrigin.Begin);

            try
            {
                using (var zipStream = new GZipStream(content, CompressionMode.Decompress, leaveOpen: true))
                {
                    zipStream.CopyTo(destinationStream);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                // On failure the partly written destination is disposed as well, so the caller's
                // stream cannot be used after an exception.
                destinationStream?.Dispose();
                throw;
            }
            finally
            {
                content.Dispose();
            }
        }

        private string GetTempFile()
        {
            return _configuration.StorageContext.GetTempFolder(_configuration.ApplicationName) + Guid.NewGuid().ToString();
        }
    }
}
