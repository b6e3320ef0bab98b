/*
 * Describes a connection to Google Takeout exports kept in a Cloud Storage bucket. Its first six
 * settings reuse the Google Cloud Storage model's Configuration names on both sides, so either
 * kind fills the same GoogleCloudStorage...Export or ...Import properties. TakeoutPrefix is the
 * one extra setting.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to Google Takeout exports in a Google Cloud Storage bucket; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsGoogleTakeoutModel : ConnectionsDetailsBase, IConnectionDetailsGoogleModel
{
    /// <summary>
    /// Shares its names with ConnectionDetailsGoogleCloudStorageModel, so a Takeout source writes
    /// the same GoogleCloudStorageDomainNameExport as a plain storage source.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleCloudStorageDomainNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleCloudStorageDomainNameImport")]
    public string DomainName { get; set; } = string.Empty;

    /// <summary>
    /// Both this path and JsonKeyPath are stored; this class does not pick between them.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleCloudStoragePrivateKeyPathExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleCloudStoragePrivateKeyPathImport")]
    public string PrivateKeyPath { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleCloudStorageJsonKeyPathExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleCloudStorageJsonKeyPathImport")]
    public string JsonKeyPath { get; set; } = string.Empty;

    /// <summary>
    /// An enum that keeps its zero value when absent from the stored JSON.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleCloudStorageAuthenticationMethodExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleCloudStorageAuthenticationMethodImport")]
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    /// <summary>
    /// Maps by side to the same service account email names as the Cloud Storage model.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleCloudStorageServiceAccountEmailExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleCloudStorageServiceAccountEmailImport")]
    public string ServiceAccountEmailAddress { get; set; } = string.Empty;

    /// <summary>
    /// The bucket that holds the Takeout exports, under the shared bucket name properties.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleCloudStorageBucketNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "GoogleCloudStorageBucketNameImport")]
    public string BucketName { get; set; } = string.Empty;

    /// <summary>
    /// The only setting here with just a Source mapping and no Destination counterpart.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "GoogleTakeoutBucketPrefixExport")]
    public string TakeoutPrefix { get; set; } = string.Empty;
}
