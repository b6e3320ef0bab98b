// Stands in for the Google Chat API client (package Google.Apis.HangoutsChat.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see HangoutsChatApi.cs).
using Google.Apis.Download;
using Google.Apis.HangoutsChat.v1.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.HangoutsChat.v1;

/// <summary>
/// Lays out the Chat client's object tree: spaces with their messages, reactions and members, then
/// media and custom emojis. Every method only builds a request holding the HTTP verb, an optional
/// body and attribute-tagged path and query properties. It also holds a URI template in which
/// reserved expansions such as {+name} or {+parent} take a whole resource name, slashes included.
/// Executing the request is left to LocalApiRequest and the HangoutsChatApi handed to the base,
/// while uploads go through the library's ResumableUpload.
/// </summary>
public class HangoutsChatService : LocalApiService
{
    public HangoutsChatService(Initializer initializer) : base(initializer, new HangoutsChatApi())
    {
        Spaces = new SpacesResource(this);
        Media = new MediaResource(this);
        CustomEmojis = new CustomEmojisResource(this);
    }

    public override string Name => "chat";

    protected override string DefaultBaseUri => "https://chat.googleapis.com/";

    public virtual SpacesResource Spaces { get; }

    public virtual MediaResource Media { get; }

    public virtual CustomEmojisResource CustomEmojis { get; }
}

public class SpacesResource(IClientService service)
{
    public virtual MessagesResource Messages { get; } = new(service);

    public virtual MembersResource Members { get; } = new(service);

    public virtual ListRequest List() => new(service);

    public virtual GetRequest Get(string name) => new(service, name);

    public virtual CreateRequest Create(Space body) => new(service, body);

    public virtual SetupRequest Setup(SetUpSpaceRequest body) => new(service, body);

    public virtual SearchRequest Search() => new(service);

    public virtual PatchRequest Patch(Space body, string name) => new(service, body, name);

    public virtual DeleteRequest Delete(string name) => new(service, name);

    public class ListRequest(IClientService service)
        : LocalApiRequest<ListSpacesResponse>(service, "GET", "v1/spaces", null)
    {
        [RequestParameter("filter", RequestParameterType.Query)]
        public virtual string Filter { get; set; }

        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class GetRequest(IClientService service, string name)
        : LocalApiRequest<Space>(service, "GET", "v1/{+name}", null)
    {
        [RequestParameter("name", RequestParameterType.Path)]
        public virtual string Name { get; } = name;

        [RequestParameter("useAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseAdminAccess { get; set; }
    }

    public class CreateRequest(IClientService service, Space body)
        : LocalApiRequest<Space>(service, "POST", "v1/spaces", body)
    {
    }

    public class SetupRequest(IClientService service, SetUpSpaceRequest body)
        : LocalApiRequest<Space>(service, "POST", "v1/spaces:setup", body)
    {
    }

    public class SearchRequest(IClientService service)
        : LocalApiRequest<SearchSpacesResponse>(service, "GET", "v1/spaces:search", null)
    {
        [RequestParameter("query", RequestParameterType.Query)]
        public virtual string Query { get; set; }

        [RequestParameter("useAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseAdminAccess { get; set; }

        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        [RequestParameter("orderBy", RequestParameterType.Query)]
        public virtual string OrderBy { get; set; }
    }

    public class PatchRequest(IClientService service, Space body, string name)
        : LocalApiRequest<Space>(service, "PATCH", "v1/{+name}", body)
    {
        [RequestParameter("name", RequestParameterType.Path)]
        public virtual string Name { get; } = name;

        /// <summary>
        /// The real client types updateMask as object, as this stub's membership PatchRequest does.
        /// Here it is a string, so only a string can be assigned.
        /// </summary>
        [RequestParameter("updateMask", RequestParameterType.Query)]
        public virtual string UpdateMask { get; set; }

        [RequestParameter("useAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseAdminAccess { get; set; }
    }

    public class DeleteRequest(IClientService service, string name)
        : LocalApiRequest<Empty>(service, "DELETE", "v1/{+name}", null)
    {
        [RequestParameter("name", RequestParameterType.Path)]
        public virtual string Name { get; } = name;

        [RequestParameter("useAdminAccess", RequestParameterType.Query)]
        public virtual bool? UseAdminAccess { get; set; }
    }

    public class MessagesResource(IClientService service)
    {
        public virtual ReactionsResource Reactions { get; } = new(service);

        public virtual ListRequest List(string parent) => new(service, parent);

        public virtual CreateRequest Create(Message body, string parent) => new(service, body, parent);

        public class ListRequest(IClientService service, string parent)
            : LocalApiRequest<ListMessagesResponse>(service, "GET", "v1/{+parent}/messages", null)
        {
            [RequestParameter("parent", RequestParameterType.Path)]
            public virtual string Parent { get; } = parent;

            [RequestParameter("filter", RequestParameterType.Query)]
            public virtual string Filter { get; set; }

            [RequestParameter("orderBy", RequestParameterType.Query)]
            public virtual string OrderBy { get; set; }

            [RequestParameter("showDeleted", RequestParameterType.Query)]
            public virtual bool? ShowDeleted { get; set; }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }
        }

        public class CreateRequest(IClientService service, Message body, string parent)
            : LocalApiRequest<Message>(service, "POST", "v1/{+parent}/messages", body)
        {
            [RequestParameter("parent", RequestParameterType.Path)]
            public virtual string Parent { get; } = parent;

            [RequestParameter("messageId", RequestParameterType.Query)]
            public virtual string MessageId { get; set; }

            [RequestParameter("messageReplyOption", RequestParameterType.Query)]
            public virtual MessageReplyOptionEnum? MessageReplyOption { get; set; }

            [RequestParameter("createMessageNotificationOptions.notificationType", RequestParameterType.Query)]
            public virtual CreateMessageNotificationOptionsNotificationTypeEnum? CreateMessageNotificationOptionsNotificationType { get; set; }

            public enum MessageReplyOptionEnum
            {
                [StringValue("MESSAGE_REPLY_OPTION_UNSPECIFIED")] MESSAGEREPLYOPTIONUNSPECIFIED,
                [StringValue("REPLY_MESSAGE_OR_FAIL")] REPLYMESSAGEORFAIL,
            }

            public enum CreateMessageNotificationOptionsNotificationTypeEnum
            {
                [StringValue("FORCE_NOTIFY")] FORCENOTIFY,
                [StringValue("SILENT")] SILENT,
            }
        }

        public class ReactionsResource(IClientService service)
        {
            public virtual CreateRequest Create(Reaction body, string parent) => new(service, body, parent);

            public virtual ListRequest List(string parent) => new(service, parent);

            public class ListRequest(IClientService service, string parent)
                : LocalApiRequest<ListReactionsResponse>(service, "GET", "v1/{+parent}/reactions", null)
            {
                [RequestParameter("parent", RequestParameterType.Path)]
                public virtual string Parent { get; } = parent;

                [RequestParameter("pageToken", RequestParameterType.Query)]
                public virtual string PageToken { get; set; }
            }

            public class CreateRequest(IClientService service, Reaction body, string parent)
                : LocalApiRequest<Reaction>(service, "POST", "v1/{+parent}/reactions", body)
            {
                [RequestParameter("parent", RequestParameterType.Path)]
                public virtual string Parent { get; } = parent;
            }
        }
    }

    public class MembersResource(IClientService service)
    {
        public virtual ListRequest List(string parent) => new(service, parent);

        public virtual DeleteRequest Delete(string name) => new(service, name);

        public virtual CreateRequest Create(Membership body, string parent) => new(service, body, parent);

        public virtual PatchRequest Patch(Membership body, string name) => new(service, body, name);

        public class CreateRequest(IClientService service, Membership body, string parent)
            : LocalApiRequest<Membership>(service, "POST", "v1/{+parent}/members", body)
        {
            [RequestParameter("parent", RequestParameterType.Path)]
            public virtual string Parent { get; } = parent;

            [RequestParameter("useAdminAccess", RequestParameterType.Query)]
            public virtual bool? UseAdminAccess { get; set; }
        }

        public class PatchRequest(IClientService service, Membership body, string name)
            : LocalApiRequest<Membership>(service, "PATCH", "v1/{+name}", body)
        {
            [RequestParameter("name", RequestParameterType.Path)]
            public virtual string Name { get; } = name;

            [RequestParameter("updateMask", RequestParameterType.Query)]
            public virtual object UpdateMask { get; set; }

            [RequestParameter("useAdminAccess", RequestParameterType.Query)]
            public virtual bool? UseAdminAccess { get; set; }
        }

        public class ListRequest(IClientService service, string parent)
            : LocalApiRequest<ListMembershipsResponse>(service, "GET", "v1/{+parent}/members", null)
        {
            [RequestParameter("parent", RequestParameterType.Path)]
            public virtual string Parent { get; } = parent;

            [RequestParameter("filter", RequestParameterType.Query)]
            public virtual string Filter { get; set; }

            [RequestParameter("showGroups", RequestParameterType.Query)]
            public virtual bool? ShowGroups { get; set; }

            [RequestParameter("showInvited", RequestParameterType.Query)]
            public virtual bool? ShowInvited { get; set; }

            [RequestParameter("useAdminAccess", RequestParameterType.Query)]
            public virtual bool? UseAdminAccess { get; set; }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }
        }

        public class DeleteRequest(IClientService service, string name)
            : LocalApiRequest<Membership>(service, "DELETE", "v1/{+name}", null)
        {
            [RequestParameter("name", RequestParameterType.Path)]
            public virtual string Name { get; } = name;

            [RequestParameter("useAdminAccess", RequestParameterType.Query)]
            public virtual bool? UseAdminAccess { get; set; }
        }
    }
}

public class MediaResource(IClientService service)
{
    public virtual UploadMediaUpload Upload(UploadAttachmentRequest body, string parent, Stream stream, string contentType) => new(service, body, parent, stream, contentType);

    public virtual DownloadRequest Download(string resourceName) => new(service, resourceName);

    public class UploadMediaUpload : ResumableUpload<UploadAttachmentRequest, UploadAttachmentResponse>
    {
        public UploadMediaUpload(IClientService service, UploadAttachmentRequest body, string parent, Stream stream, string contentType)
            : base(service, "/upload/v1/{+parent}/attachments:upload", "POST", stream, contentType)
        {
            Body = body;
            Parent = parent;
        }

        [RequestParameter("parent", RequestParameterType.Path)]
        public virtual string Parent { get; }
    }

    public class DownloadRequest(IClientService service, string resourceName)
        : LocalApiRequest<Media>(service, "GET", "v1/media/{+resourceName}", null)
    {
        [RequestParameter("resourceName", RequestParameterType.Path)]
        public virtual string ResourceName { get; } = resourceName;

        public virtual MediaDownloader MediaDownloader => _downloader ??= new MediaDownloader(Service);

        private MediaDownloader _downloader;

        /// <summary>
        /// The real Download returns nothing and hides download failures, leaving
        /// DownloadWithStatus to report them. In this stub it returns the same progress object as
        /// DownloadWithStatus, since both call the same DownloadMedia helper.
        /// </summary>
        public virtual IDownloadProgress Download(Stream stream) => DownloadMedia(stream, MediaDownloader);

        public virtual Task<IDownloadProgress> DownloadAsync(Stream stream) => DownloadMediaAsync(stream, MediaDownloader);

        public virtual IDownloadProgress DownloadWithStatus(Stream stream) => DownloadMedia(stream, MediaDownloader);
    }
}

public class CustomEmojisResource(IClientService service)
{
    public virtual ListRequest List() => new(service);

    public virtual GetRequest Get(string name) => new(service, name);

    public virtual CreateRequest Create(CustomEmoji body) => new(service, body);

    public class ListRequest(IClientService service)
        : LocalApiRequest<ListCustomEmojisResponse>(service, "GET", "v1/customEmojis", null)
    {
        [RequestParameter("filter", RequestParameterType.Query)]
        public virtual string Filter { get; set; }

        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class GetRequest(IClientService service, string name)
        : LocalApiRequest<CustomEmoji>(service, "GET", "v1/{+name}", null)
    {
        [RequestParameter("name", RequestParameterType.Path)]
        public virtual string Name { get; } = name;
    }

    public class CreateRequest(IClientService service, CustomEmoji body)
        : LocalApiRequest<CustomEmoji>(service, "POST", "v1/customEmojis", body)
    {
    }
}
