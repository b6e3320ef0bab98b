namespace ObbeNo.Domain.Platforms;

/// <summary>
/// The destination platforms as the portal groups them (several engine import platforms are one here).
/// </summary>
public enum DestinationPlatform
{
    Unknown,
    GoogleWorkspace,
    GoogleVault,
    GoogleCloudStorage,
    Office365,
    ExchangeOnlineArchive,
    OneDrive,
    SharePointOnline,
    SharePoint,
    Exchange,
    Box,
    Dropbox,
    AmazonStorage,
    AzureStorage,
    Pst
}
