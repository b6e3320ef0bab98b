namespace ObbeNo.Domain.Platforms;

/// <summary>
/// The source platforms as the portal groups them (several engine export platforms are one here).
/// </summary>
public enum SourcePlatform
{
    Unknown,
    GoogleWorkspace,
    GoogleVault,
    GoogleTakeout,
    GoogleCloudStorage,
    Office365,
    ExchangeOnline,
    OneDrive,
    SharePointOnline,
    SharePoint,
    Exchange,
    HostedExchange,
    Imap,
    Zimbra,
    PST,
    MailArchive,
    FileSystem,
    Box,
    Dropbox,
    AmazonStorage,
    AzureStorage,
    Scalix,
    OracleCommunications,
    Dummy
}
