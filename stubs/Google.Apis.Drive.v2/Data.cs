// Stands in for the data classes of the Drive API v2 client (package Google.Apis.Drive.v2), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Drive.v2.Data;

public class File : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Title { get; set; }

    public virtual string MimeType { get; set; }

    public virtual string Description { get; set; }

    public virtual string OriginalFilename { get; set; }

    public virtual string DownloadUrl { get; set; }

    public virtual string AlternateLink { get; set; }

    public virtual bool? ExplicitlyTrashed { get; set; }

    public virtual string DriveId { get; set; }

    public virtual string Md5Checksum { get; set; }

    public virtual long? FileSize { get; set; }

    public virtual long? QuotaBytesUsed { get; set; }

    public virtual long? Version { get; set; }

    /// <summary>
    /// Here createdDate is bound straight to this DateTimeOffset property. The client library binds
    /// it to a CreatedDateRaw string and derives this property from that, so this stub has no
    /// CreatedDateRaw. The other DateTimeOffset date properties below follow the same pattern.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("createdDate")]
    public virtual DateTimeOffset? CreatedDateDateTimeOffset { get; set; }

    [Newtonsoft.Json.JsonProperty("modifiedDate")]
    public virtual DateTimeOffset? ModifiedDateDateTimeOffset { get; set; }

    public virtual bool? OwnedByMe { get; set; }

    public virtual bool? AppDataContents { get; set; }

    public virtual bool? InheritedPermissionsDisabled { get; set; }

    public virtual bool? WritersCanShare { get; set; }

    public virtual IDictionary<string,string> ExportLinks { get; set; }

    public virtual IList<User> Owners { get; set; }

    public virtual User LastModifyingUser { get; set; }

    public virtual IList<ParentReference> Parents { get; set; }

    public virtual IList<Property> Properties { get; set; }

    public virtual LabelsData Labels { get; set; }

    public virtual ShortcutDetailsData ShortcutDetails { get; set; }

    public virtual CapabilitiesData Capabilities { get; set; }

    public class LabelsData
    {
        public virtual bool? Trashed { get; set; }

        public virtual bool? Starred { get; set; }

        public virtual bool? Restricted { get; set; }
    }

    public class ShortcutDetailsData
    {
        public virtual string TargetId { get; set; }

        public virtual string TargetMimeType { get; set; }
    }

    public class CapabilitiesData
    {
        public virtual bool? CanDownload { get; set; }
    }

    public virtual string ETag { get; set; }
}

public class FileList : IDirectResponseSchema
{
    public virtual IList<File> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ParentReference : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual bool? IsRoot { get; set; }

    public virtual string ETag { get; set; }
}

public class Property : IDirectResponseSchema
{
    public virtual string Key { get; set; }

    public virtual string Value { get; set; }

    public virtual string Visibility { get; set; }

    public virtual string ETag { get; set; }
}

public class Permission : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Name { get; set; }

    public virtual string EmailAddress { get; set; }

    public virtual string Domain { get; set; }

    public virtual string Type { get; set; }

    public virtual string Role { get; set; }

    public virtual string Value { get; set; }

    public virtual string View { get; set; }

    public virtual bool? WithLink { get; set; }

    public virtual bool? InheritedPermissionsDisabled { get; set; }

    public virtual IList<string> AdditionalRoles { get; set; }

    [Newtonsoft.Json.JsonProperty("expirationDate")]
    public virtual DateTimeOffset? ExpirationDateDateTimeOffset { get; set; }

    public virtual IList<PermissionDetailsData> PermissionDetails { get; set; }

    public virtual IList<TeamDrivePermissionDetailsData> TeamDrivePermissionDetails { get; set; }

    public class PermissionDetailsData
    {
        public virtual bool? Inherited { get; set; }

        public virtual string Role { get; set; }

        public virtual string PermissionType { get; set; }
    }

    public class TeamDrivePermissionDetailsData
    {
        public virtual bool? Inherited { get; set; }

        public virtual string Role { get; set; }
    }

    public virtual string ETag { get; set; }
}

public class PermissionList : IDirectResponseSchema
{
    public virtual IList<Permission> Items { get; set; }

    public virtual string Kind { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string SelfLink { get; set; }

    public virtual string ETag { get; set; }
}

public class PermissionId : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string ETag { get; set; }
}

public class User : IDirectResponseSchema
{
    public virtual string DisplayName { get; set; }

    public virtual string EmailAddress { get; set; }

    public virtual bool? IsAuthenticatedUser { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// The client library's About carries many more fields, such as quota and user details. This one
/// holds only the three that the local about call fills in.
/// </summary>
public class About : IDirectResponseSchema
{
    public virtual string DomainSharingPolicy { get; set; }

    public virtual bool? CanCreateDrives { get; set; }

    public virtual string RootFolderId { get; set; }

    public virtual string ETag { get; set; }
}

public class Drive : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Name { get; set; }

    public virtual string ETag { get; set; }
}

public class DriveList : IDirectResponseSchema
{
    public virtual IList<Drive> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Revision : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string MimeType { get; set; }

    public virtual string OriginalFilename { get; set; }

    public virtual string DownloadUrl { get; set; }

    public virtual IDictionary<string,string> ExportLinks { get; set; }

    [Newtonsoft.Json.JsonProperty("modifiedDate")]
    public virtual DateTimeOffset? ModifiedDateDateTimeOffset { get; set; }

    public virtual long? FileSize { get; set; }

    public virtual string Md5Checksum { get; set; }

    public virtual User LastModifyingUser { get; set; }

    public virtual string ETag { get; set; }
}

public class RevisionList : IDirectResponseSchema
{
    public virtual IList<Revision> Items { get; set; }

    public virtual string ETag { get; set; }
}

public class Comment : IDirectResponseSchema
{
    public virtual string CommentId { get; set; }

    public virtual string Content { get; set; }

    public virtual string Anchor { get; set; }

    public virtual string Status { get; set; }

    public virtual User Author { get; set; }

    public virtual ContextData Context { get; set; }

    public virtual IList<CommentReply> Replies { get; set; }

    [Newtonsoft.Json.JsonProperty("createdDate")]
    public virtual DateTimeOffset? CreatedDateDateTimeOffset { get; set; }

    [Newtonsoft.Json.JsonProperty("modifiedDate")]
    public virtual DateTimeOffset? ModifiedDateDateTimeOffset { get; set; }

    public class ContextData
    {
        public virtual string Type { get; set; }

        public virtual string Value { get; set; }
    }

    public virtual string ETag { get; set; }
}

public class CommentReply : IDirectResponseSchema
{
    public virtual string ReplyId { get; set; }

    public virtual string Content { get; set; }

    public virtual string Verb { get; set; }

    public virtual User Author { get; set; }

    [Newtonsoft.Json.JsonProperty("createdDate")]
    public virtual DateTimeOffset? CreatedDateDateTimeOffset { get; set; }

    [Newtonsoft.Json.JsonProperty("modifiedDate")]
    public virtual DateTimeOffset? ModifiedDateDateTimeOffset { get; set; }

    public virtual string ETag { get; set; }
}

public class CommentList : IDirectResponseSchema
{
    public virtual IList<Comment> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}
