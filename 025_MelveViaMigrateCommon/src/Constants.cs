namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Metadata keys that the cloud storage services write beside the stored objects and read back
    /// (the compressor marks compressed content; the services keep the hash and the encryption flag).
    /// </summary>
    public static partial class Constants
    {
        public const string COMPRESSED_OBJECT_KEY = "compressed";

        /// <summary>
        /// The compressor's key, as the storage services read it.
        /// </summary>
        public const string CompressedContentKey = COMPRESSED_OBJECT_KEY;

        public const string HashMetadataKey = "hash";
        public const string EncryptedContentKey = "encrypted";

        /// <summary>
        /// The prefix S3 gives user-defined metadata.
        /// </summary>
        public const string AmazonMetadataPrefix = "x-amz-meta-";
    }
}
