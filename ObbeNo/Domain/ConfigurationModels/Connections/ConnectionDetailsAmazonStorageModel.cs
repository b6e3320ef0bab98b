/*
 * Holds the five S3 connection settings that ReadSettings deserializes and
 * ConnectionConfigMapHelper.Apply copies into a batch. Each property has one Source and one
 * Destination mapping, so one stored connection can serve either side. Unset strings start empty
 * rather than null.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to an Amazon S3 bucket; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsAmazonStorageModel : ConnectionsDetailsBase
{
    /// <summary>
    /// A source batch gets the Export name and a destination batch the Import name; a source
    /// connection fills AmazonStorageDomainNameExport.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "AmazonStorageDomainNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AmazonStorageDomainNameImport")]
    public string DomainName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "AmazonStorageAccessKeyExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AmazonStorageAccessKeyImport")]
    public string AccessKey { get; set; } = string.Empty;

    /// <summary>
    /// The only setting here marked WriteOnlySecret.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "AmazonStorageSecretKeyExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AmazonStorageSecretKeyImport")]
    [WriteOnlySecret]
    public string SecretKey { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "AmazonStorageBucketNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AmazonStorageBucketNameImport")]
    public string BucketName { get; set; } = string.Empty;

    /// <summary>
    /// The region is mapped per side like the bucket name, so source and destination buckets can
    /// sit in different regions.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "AmazonStorageBucketRegionExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AmazonStorageBucketRegionImport")]
    public string BucketRegion { get; set; } = string.Empty;
}
