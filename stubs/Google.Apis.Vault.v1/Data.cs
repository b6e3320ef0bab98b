// Stands in for the data classes of the Vault API client (package Google.Apis.Vault.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Vault.v1.Data;

/// <summary>
/// Has no MatterPermissions, unlike the client library's Matter.
/// </summary>
public class Matter : IDirectResponseSchema
{
    public virtual string MatterId { get; set; }

    public virtual string Name { get; set; }

    public virtual string Description { get; set; }

    public virtual string State { get; set; }

    public virtual string ETag { get; set; }
}

public class ListMattersResponse : IDirectResponseSchema
{
    public virtual IList<Matter> Matters { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class CloseMatterRequest : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}

public class CloseMatterResponse : IDirectResponseSchema
{
    public virtual Matter Matter { get; set; }

    public virtual string ETag { get; set; }
}

public class Hold : IDirectResponseSchema
{
    public virtual string HoldId { get; set; }

    public virtual string Name { get; set; }

    public virtual string Corpus { get; set; }

    public virtual IList<HeldAccount> Accounts { get; set; }

    public virtual CorpusQuery Query { get; set; }

    public virtual string ETag { get; set; }
}

public class HeldAccount : IDirectResponseSchema
{
    public virtual string AccountId { get; set; }

    public virtual string Email { get; set; }

    public virtual string ETag { get; set; }
}

public class CorpusQuery : IDirectResponseSchema
{
    public virtual HeldMailQuery MailQuery { get; set; }

    public virtual string ETag { get; set; }
}

public class HeldMailQuery : IDirectResponseSchema
{
    public virtual string Terms { get; set; }

    [Newtonsoft.Json.JsonProperty("startTime")]
    public virtual DateTimeOffset? StartTimeDateTimeOffset { get; set; }

    [Newtonsoft.Json.JsonProperty("endTime")]
    public virtual DateTimeOffset? EndTimeDateTimeOffset { get; set; }

    public virtual string ETag { get; set; }
}

public class Export : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string MatterId { get; set; }

    public virtual string Name { get; set; }

    public virtual string Status { get; set; }

    public virtual Query Query { get; set; }

    public virtual ExportOptions ExportOptions { get; set; }

    public virtual CloudStorageSink CloudStorageSink { get; set; }

    public virtual string ETag { get; set; }
}

public class CloudStorageSink : IDirectResponseSchema
{
    public virtual IList<CloudStorageFile> Files { get; set; }

    public virtual string ETag { get; set; }
}

public class CloudStorageFile : IDirectResponseSchema
{
    public virtual string BucketName { get; set; }

    public virtual string ObjectName { get; set; }

    public virtual long? Size { get; set; }

    public virtual string Md5Hash { get; set; }

    public virtual string ETag { get; set; }
}

public class ExportOptions : IDirectResponseSchema
{
    public virtual MailExportOptions MailOptions { get; set; }

    public virtual DriveExportOptions DriveOptions { get; set; }

    public virtual string ETag { get; set; }
}

public class MailExportOptions : IDirectResponseSchema
{
    public virtual string ExportFormat { get; set; }

    public virtual bool? ShowConfidentialModeContent { get; set; }

    public virtual bool? UseNewExport { get; set; }

    public virtual string ETag { get; set; }
}

public class DriveExportOptions : IDirectResponseSchema
{
    public virtual bool? IncludeAccessInfo { get; set; }

    public virtual string ETag { get; set; }
}

public class Query : IDirectResponseSchema
{
    public virtual string Corpus { get; set; }

    public virtual string Terms { get; set; }

    public virtual string DataScope { get; set; }

    public virtual string SearchMethod { get; set; }

    public virtual AccountInfo AccountInfo { get; set; }

    /// <summary>
    /// Carries no startTime JSON name, unlike HeldMailQuery here and the client library, where it
    /// maps to the API's startTime field.
    /// </summary>
    public virtual DateTimeOffset? StartTimeDateTimeOffset { get; set; }

    public virtual DateTimeOffset? EndTimeDateTimeOffset { get; set; }

    public virtual string TimeZone { get; set; }

    public virtual MailOptions MailOptions { get; set; }

    public virtual DriveOptions DriveOptions { get; set; }

    public virtual string ETag { get; set; }
}

public class AccountInfo : IDirectResponseSchema
{
    public virtual IList<string> Emails { get; set; }

    public virtual string ETag { get; set; }
}

public class MailOptions : IDirectResponseSchema
{
    public virtual bool? ExcludeDrafts { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Empty here, while the client library's DriveOptions has IncludeSharedDrives and VersionDate
/// among others.
/// </summary>
public class DriveOptions : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}

public class Empty : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}
