/*
 * Builds Azure Blob Storage clients and endpoints for a chosen cloud environment.
 * GetBlobServiceClient checks the account name and key and gets the service URI from
 * BuildBlobEndpoint, which an emulator host variable can redirect. It signs requests with a shared
 * key. If no options are given, it uses defaults with exponential retries and a fixed User-Agent
 * header added by CustomUserAgentPolicy. ParseEncryptionKeyUri, used separately, splits a key URL
 * into its base address and last path segment.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.AzureUtils;

public static class AzureClientHelper
{
    /// <summary>
    /// US Government L4 and L5 share one suffix, and PPE and any unlisted environment use the
    /// public suffix.
    /// </summary>
    private static string BuildEndpointSuffix(AzureEnvironment region)
    {
        switch (region)
        {
            case AzureEnvironment.USGovernmentL4:
            case AzureEnvironment.USGovernmentL5:
                return "core.usgovcloudapi.net";
            case AzureEnvironment.China:
                return "core.chinacloudapi.cn";
            case AzureEnvironment.PPE:
                return "core.windows.net";
            default:
                return "core.windows.net";
        }
    }

    private static global::Azure.Storage.StorageSharedKeyCredential CreateSharedKeyCredential(string accountName, string accountKey)
    {
        return new global::Azure.Storage.StorageSharedKeyCredential(accountName, accountKey);
    }

    /// <summary>
    /// Options passed in are used as they are, and retryCount is then ignored.
    /// </summary>
    public static BlobServiceClient GetBlobServiceClient(AzureEnvironment region, string accountName,
        string accountKey, int retryCount, BlobClientOptions blobClientOptions = null)
    {
        ThrowIf.Argument.IsEmpty(accountName, nameof(accountName));
        ThrowIf.Argument.IsEmpty(accountKey, nameof(accountKey));

        return new BlobServiceClient(new Uri(BuildBlobEndpoint(region, accountName)),
            CreateSharedKeyCredential(accountName, accountKey),
            blobClientOptions ?? GetDefaultClientOptions(retryCount));
    }

    public static string BuildBlobEndpoint(AzureEnvironment region, string accountName)
    {
        ThrowIf.Argument.IsEmpty(accountName, nameof(accountName));
        // A blob server on this machine (such as Azurite), which serves each account under its path.
        if (Environment.GetEnvironmentVariable("AZURE_BLOB_EMULATOR_HOST") is { Length: > 0 } emulator)
        {
            // Trimming the trailing slash means the account path is always joined by exactly one
            // slash, whether or not the variable ends in one.
            return emulator.TrimEnd('/') + "/" + accountName;
        }

        var endpointSuffix = AzureClientHelper.BuildEndpointSuffix(region);
        return "https://" + accountName + ".blob." + endpointSuffix;
    }

    /// <summary>
    /// Returns false with both outputs empty when the URL is null or empty. A string that is not an
    /// absolute URI makes the Uri constructor throw UriFormatException instead.
    /// </summary>
    public static bool ParseEncryptionKeyUri(string encryptionKeyUrl, out string baseKeyUrl, out string keyName)
    {
        var result = false;

        baseKeyUrl = string.Empty;
        keyName = string.Empty;

        if (string.IsNullOrEmpty(encryptionKeyUrl)) return false;

        var uri = new Uri(encryptionKeyUrl);
        // Keeps only the scheme, host and any non-default port, and drops the path, query and
        // fragment.
        baseKeyUrl = uri.Scheme + "://" + uri.Host;
        if (!uri.IsDefaultPort) baseKeyUrl = $"{baseKeyUrl}:{uri.Port}";

        // The last segment keeps its trailing slash, hence the Trim. A path ending "/keys/name/"
        // yields "name", while a URL with no path has only the segment "/" and so yields an empty
        // name and a false result.
        keyName = uri.Segments.Last()?.Trim('/');

        if (!string.IsNullOrEmpty(keyName))
            result = true;

        return result;
    }

    private static BlobClientOptions GetDefaultClientOptions(int retryCount)
    {
        // Pins the service version. Retries are exponential, built-in logging and
        // telemetry are turned off, and the service user agent is added once per call.
        var options = new BlobClientOptions(BlobClientOptions.ServiceVersion.V2026_06_06);
        // This is the number of retries after the first attempt, not the total number of attempts.
        options.Retry.MaxRetries = retryCount;
        options.Retry.Mode = global::Azure.Core.RetryMode.Exponential;
        options.Diagnostics.IsDistributedTracingEnabled = false;
        options.Diagnostics.IsLoggingContentEnabled = false;
        options.Diagnostics.IsLoggingEnabled = false;
        options.Diagnostics.IsTelemetryEnabled = false;
        options.AddPolicy(new CustomUserAgentPolicy(VersionHelper.GetServiceUserAgent()),
            global::Azure.Core.HttpPipelinePosition.PerCall);
        return options;
    }
}

/// <summary>
/// Sets the User-Agent header on each outgoing request, replacing any value already there rather
/// than appending to it.
/// </summary>
public class CustomUserAgentPolicy : global::Azure.Core.Pipeline.HttpPipelineSynchronousPolicy
{
    private readonly string _userAgent;

    public CustomUserAgentPolicy(string userAgent)
    {
        _userAgent = userAgent;
    }

    public override void OnSendingRequest(global::Azure.Core.HttpMessage message)
    {
        message.Request.Headers.SetValue("User-Agent", _userAgent);
    }
}
