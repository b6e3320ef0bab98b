/*
 * Reads a blob's client-side encryption metadata and extracts the content IV after checking that
 * the wrapping scheme matches what AesKeyWrapper handles. The three classes are plain shapes for
 * System.Text.Json, which fills them from JSON properties by name. EncryptionMetadataReader
 * deserializes one metadata entry into EncryptionMetadata, validates its WrappedContentKey, and
 * then returns ContentEncryptionIV.
 */
using Azure.Storage.Blobs.Models;
using System;
using System.Text.Json;

internal sealed class EncryptionAgentInfo
{
    private string _Algorithm;
    public string Protocol { get; set; }
    public string EncryptionAlgorithm
    {
        get
        {
            return _Algorithm;
        }
        set
        {
            _Algorithm = value;
        }
    }
}

internal sealed class WrappedKeyInfo
{
    private string _Algorithm;

    public string KeyId { get; set; }
    public string EncryptedKey { get; set; }
    public string Algorithm
    {
        get
        {
            return _Algorithm;
        }
        set
        {
            _Algorithm = value;
        }
    }
}

/// <summary>
/// Root of the deserialized JSON; nested objects fill WrappedContentKey and EncryptionAgent, and
/// properties absent from the JSON stay null.
/// </summary>
internal sealed class EncryptionMetadata
{
    public string EncryptionMode { get; set; }
    public string ContentEncryptionIV { get; set; }
    public WrappedKeyInfo WrappedContentKey { get; set; }
    public EncryptionAgentInfo EncryptionAgent { get; set; }
}

internal static class EncryptionMetadataReader
{
    /// <summary>
    /// Returns false with an empty string when the properties, their metadata or the encryption
    /// entry is missing. Returns true only after every check passes; a failed check throws
    /// EncryptionVersionNotSupportedException instead of returning false.
    /// </summary>
    internal static bool TryGetContentIv(BlobProperties blobProperties, out string encryptionIv)
    {
        encryptionIv = string.Empty;
        // A null blobProperties or Metadata makes this null, which GetValueOrDefault turns into
        // false.
        bool? hasMetadata = blobProperties?.Metadata?.ContainsKey(StringResolver.Lookup(-1450709705));
        if (hasMetadata.GetValueOrDefault())
        {
            EncryptionMetadata encryptionMetadata;
            try
            {
                encryptionMetadata = JsonSerializer.Deserialize<EncryptionMetadata>(blobProperties?.Metadata[StringResolver.Lookup(-1450709705)]);
            }
            catch (Exception ex)
            {
                // Malformed JSON is reported as an unsupported encryption version, keeping the
                // parser's message and the inner exception.
                throw new MelveVia.Migrate.Migration.Azure.Exceptions.EncryptionVersionNotSupportedException(StringResolver.Lookup(-1450711182) + ex.Message, ex);
            }
            if (!MelveVia.Migrate.Common.StringExtensions.Compare(StringResolver.Lookup(-1450711124), encryptionMetadata?.WrappedContentKey?.Algorithm, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new MelveVia.Migrate.Migration.Azure.Exceptions.EncryptionVersionNotSupportedException(StringResolver.Lookup(-1450711117) + encryptionMetadata?.WrappedContentKey?.Algorithm + StringResolver.Lookup(-1450711157));
            }
            // The expected key id is the same lookup key that AesKeyWrapper.KeyId returns.
            if (!MelveVia.Migrate.Common.StringExtensions.Compare(StringResolver.Lookup(-1450711069), encryptionMetadata?.WrappedContentKey?.KeyId, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new MelveVia.Migrate.Migration.Azure.Exceptions.EncryptionVersionNotSupportedException(StringResolver.Lookup(-1450711103) + encryptionMetadata?.WrappedContentKey?.KeyId);
            }
            if (string.IsNullOrEmpty(encryptionMetadata?.WrappedContentKey?.EncryptedKey))
            {
                throw new MelveVia.Migrate.Migration.Azure.Exceptions.EncryptionVersionNotSupportedException(StringResolver.Lookup(-1450713056));
            }
            if (string.IsNullOrEmpty(encryptionMetadata?.ContentEncryptionIV))
            {
                throw new MelveVia.Migrate.Migration.Azure.Exceptions.EncryptionVersionNotSupportedException(StringResolver.Lookup(-1450713066));
            }
            // The IV is returned as the string stored in the JSON, without decoding.
            encryptionIv = encryptionMetadata?.ContentEncryptionIV;
            return true;
        }
        return false;
    }
}
