// Stands in for the Drive API v2 client (package Google.Apis.Drive.v2), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see DriveApi.cs).
using Google.Apis.Download;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Drive.v2;

/// <summary>The base of this API's requests.</summary>
public abstract class DriveBaseServiceRequest<TResponse>(IClientService service, string httpMethod, string restPath, object body)
    : LocalApiRequest<TResponse>(service, httpMethod, restPath, body);

public class DriveService : LocalApiService
{
    /// <summary>
    /// Only a constructor taking an Initializer is offered, unlike the library's DriveService,
    /// which also has a parameterless constructor that uses a default Initializer.
    /// </summary>
    public DriveService(Initializer initializer) : base(initializer, new DriveApi())
    {
        Files = new FilesResource(this);
        Permissions = new PermissionsResource(this);
        Drives = new DrivesResource(this);
        Comments = new CommentsResource(this);
        About = new AboutResource(this);
        Revisions = new RevisionsResource(this);
        Replies = new RepliesResource(this);
    }

    public override string Name => "drive";

    protected override string DefaultBaseUri => "https://www.googleapis.com/";

    public virtual FilesResource Files { get; }

    public virtual PermissionsResource Permissions { get; }

    public virtual DrivesResource Drives { get; }

    public virtual CommentsResource Comments { get; }

    public virtual AboutResource About { get; }

    public virtual RevisionsResource Revisions { get; }

    public virtual RepliesResource Replies { get; }

    public static class Scope
    {
        public const string Drive = "https://www.googleapis.com/auth/drive";
        public const string DriveAppdata = "https://www.googleapis.com/auth/drive.appdata";
    }
}

public class FilesResource(IClientService service)
{
    public virtual GetRequest Get(string fileId) => new(service, fileId);

    public virtual ListRequest List() => new(service);

    public virtual InsertRequest Insert(Data.File body) => new(service, body);

    public virtual InsertMediaUpload Insert(Data.File body, Stream stream, string contentType) => new(service, body, stream, contentType);

    public virtual PatchRequest Patch(Data.File body, string fileId) => new(service, body, fileId);

    public virtual UpdateMediaUpload Update(Data.File body, string fileId, Stream stream, string contentType) => new(service, body, fileId, stream, contentType);

    public virtual CopyRequest Copy(Data.File body, string fileId) => new(service, body, fileId);

    public virtual TouchRequest Touch(string fileId) => new(service, fileId);

    public virtual DeleteRequest Delete(string fileId) => new(service, fileId);

    public class GetRequest(IClientService service, string fileId)
        : DriveBaseServiceRequest<Data.File>(service, "GET", "drive/v2/files/{fileId}", null)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }

        public virtual MediaDownloader MediaDownloader => _downloader ??= new MediaDownloader(Service);

        private MediaDownloader _downloader;

        /// <summary>
        /// Download returns the download progress here, just as DownloadWithStatus does, unlike the
        /// library, whose Download returns nothing and leaves the status to DownloadWithStatus.
        /// </summary>
        public virtual IDownloadProgress Download(Stream stream) => DownloadMedia(stream, MediaDownloader);

        public virtual Task<IDownloadProgress> DownloadAsync(Stream stream) => DownloadMediaAsync(stream, MediaDownloader);

        public virtual IDownloadProgress DownloadWithStatus(Stream stream) => DownloadMedia(stream, MediaDownloader);
    }

    public class ListRequest(IClientService service)
        : DriveBaseServiceRequest<FileList>(service, "GET", "drive/v2/files", null)
    {
        [RequestParameter("q", RequestParameterType.Query)]
        public virtual string Q { get; set; }

        [RequestParameter("corpora", RequestParameterType.Query)]
        public virtual string Corpora { get; set; }

        [RequestParameter("driveId", RequestParameterType.Query)]
        public virtual string DriveId { get; set; }

        [RequestParameter("spaces", RequestParameterType.Query)]
        public virtual string Spaces { get; set; }

        [RequestParameter("orderBy", RequestParameterType.Query)]
        public virtual string OrderBy { get; set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        [RequestParameter("includeItemsFromAllDrives", RequestParameterType.Query)]
        public virtual bool? IncludeItemsFromAllDrives { get; set; }

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class InsertRequest(IClientService service, Data.File body)
        : DriveBaseServiceRequest<Data.File>(service, "POST", "drive/v2/files", body)
    {
        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class PatchRequest(IClientService service, Data.File body, string fileId)
        : DriveBaseServiceRequest<Data.File>(service, "PATCH", "drive/v2/files/{fileId}", body)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("setModifiedDate", RequestParameterType.Query)]
        public virtual bool? SetModifiedDate { get; set; }

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class InsertMediaUpload : ResumableUpload<Data.File, Data.File>
    {
        public InsertMediaUpload(IClientService service, Data.File body, Stream stream, string contentType)
            : base(service, "/upload/drive/v2/files", "POST", stream, contentType)
        {
            Body = body;
        }

        [RequestParameter("convert", RequestParameterType.Query)]
        public virtual bool? Convert { get; set; }

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class UpdateMediaUpload : ResumableUpload<Data.File, Data.File>
    {
        public UpdateMediaUpload(IClientService service, Data.File body, string fileId, Stream stream, string contentType)
            : base(service, "/upload/drive/v2/files/{fileId}", "PUT", stream, contentType)
        {
            Body = body;
            FileId = fileId;
        }

        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; }

        [RequestParameter("setModifiedDate", RequestParameterType.Query)]
        public virtual bool? SetModifiedDate { get; set; }

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class CopyRequest(IClientService service, Data.File body, string fileId)
        : DriveBaseServiceRequest<Data.File>(service, "POST", "drive/v2/files/{fileId}/copy", body)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class TouchRequest(IClientService service, string fileId)
        : DriveBaseServiceRequest<Data.File>(service, "POST", "drive/v2/files/{fileId}/touch", null)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class DeleteRequest(IClientService service, string fileId)
        : DriveBaseServiceRequest<string>(service, "DELETE", "drive/v2/files/{fileId}", null)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }
}

public class PermissionsResource(IClientService service)
{
    public virtual ListRequest List(string fileId) => new(service, fileId);

    public virtual InsertRequest Insert(Permission body, string fileId) => new(service, body, fileId);

    public virtual DeleteRequest Delete(string fileId, string permissionId) => new(service, fileId, permissionId);

    public virtual GetIdForEmailRequest GetIdForEmail(string email) => new(service, email);

    public class ListRequest(IClientService service, string fileId)
        : DriveBaseServiceRequest<PermissionList>(service, "GET", "drive/v2/files/{fileId}/permissions", null)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        [RequestParameter("useDomainAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseDomainAdminAccess { get; set; }

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class InsertRequest(IClientService service, Permission body, string fileId)
        : DriveBaseServiceRequest<Permission>(service, "POST", "drive/v2/files/{fileId}/permissions", body)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("sendNotificationEmails", RequestParameterType.Query)]
        public virtual bool? SendNotificationEmails { get; set; }

        [RequestParameter("useDomainAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseDomainAdminAccess { get; set; }

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class DeleteRequest(IClientService service, string fileId, string permissionId)
        : DriveBaseServiceRequest<string>(service, "DELETE", "drive/v2/files/{fileId}/permissions/{permissionId}", null)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("permissionId", RequestParameterType.Path)]
        public virtual string PermissionId { get; } = permissionId;

        [RequestParameter("useDomainAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseDomainAdminAccess { get; set; }

        [RequestParameter("supportsAllDrives", RequestParameterType.Query)]
        public virtual bool? SupportsAllDrives { get; set; }
    }

    public class GetIdForEmailRequest(IClientService service, string email)
        : DriveBaseServiceRequest<PermissionId>(service, "GET", "drive/v2/permissionIds/{email}", null)
    {
        [RequestParameter("email", RequestParameterType.Path)]
        public virtual string Email { get; } = email;
    }
}

public class DrivesResource(IClientService service)
{
    public virtual ListRequest List() => new(service);

    public virtual InsertRequest Insert(Data.Drive body, string requestId) => new(service, body, requestId);

    public class InsertRequest(IClientService service, Data.Drive body, string requestId)
        : DriveBaseServiceRequest<Data.Drive>(service, "POST", "drive/v2/drives", body)
    {
        [RequestParameter("requestId", RequestParameterType.Query)]
        public virtual string RequestId { get; } = requestId;
    }

    public class ListRequest(IClientService service)
        : DriveBaseServiceRequest<DriveList>(service, "GET", "drive/v2/drives", null)
    {
        [RequestParameter("q", RequestParameterType.Query)]
        public virtual string Q { get; set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        [RequestParameter("useDomainAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseDomainAdminAccess { get; set; }
    }
}

public class RevisionsResource(IClientService service)
{
    public virtual ListRequest List(string fileId) => new(service, fileId);

    public class ListRequest(IClientService service, string fileId)
        : DriveBaseServiceRequest<RevisionList>(service, "GET", "drive/v2/files/{fileId}/revisions", null)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;
    }
}

public class CommentsResource(IClientService service)
{
    public virtual ListRequest List(string fileId) => new(service, fileId);

    public virtual InsertRequest Insert(Comment body, string fileId) => new(service, body, fileId);

    public class ListRequest(IClientService service, string fileId)
        : DriveBaseServiceRequest<CommentList>(service, "GET", "drive/v2/files/{fileId}/comments", null)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class InsertRequest(IClientService service, Comment body, string fileId)
        : DriveBaseServiceRequest<Comment>(service, "POST", "drive/v2/files/{fileId}/comments", body)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;
    }
}

public class RepliesResource(IClientService service)
{
    public virtual InsertRequest Insert(CommentReply body, string fileId, string commentId) => new(service, body, fileId, commentId);

    public class InsertRequest(IClientService service, CommentReply body, string fileId, string commentId)
        : DriveBaseServiceRequest<CommentReply>(service, "POST", "drive/v2/files/{fileId}/comments/{commentId}/replies", body)
    {
        [RequestParameter("fileId", RequestParameterType.Path)]
        public virtual string FileId { get; } = fileId;

        [RequestParameter("commentId", RequestParameterType.Path)]
        public virtual string CommentId { get; } = commentId;
    }
}

public class AboutResource(IClientService service)
{
    public virtual GetRequest Get() => new(service);

    public class GetRequest(IClientService service)
        : DriveBaseServiceRequest<About>(service, "GET", "drive/v2/about", null)
    {
    }
}
