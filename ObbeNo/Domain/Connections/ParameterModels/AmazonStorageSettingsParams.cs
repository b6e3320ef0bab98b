namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to an Amazon S3 bucket, as a request gives them.
/// </summary>
public class AmazonStorageSettingsParams : IPlatformConnectionSettingsParams
{
    public string DomainName { get; set; } = string.Empty;

    public string AccessKey { get; set; } = string.Empty;

    public string SecretKey { get; set; } = string.Empty;

    public string BucketName { get; set; } = string.Empty;

    public string BucketRegion { get; set; } = string.Empty;
}
