// Stands in for the Gmail API client (package Google.Apis.Gmail.v1), which no registry serves: only the
// members the callers use. Calls are served from a local folder by Stubs.GoogleApis.LocalApiHandler (GmailApi.cs).
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Gmail.v1;

/// <summary>
/// Lays out the Gmail client's object tree, from the service to Users and then to Messages, Labels
/// and Settings. Every method only builds a request object. That object holds the HTTP verb, a path
/// template under gmail/v1/users/{userId}, the body if there is one, and attribute-tagged path and
/// query properties that fill the template. Executing the request is left to LocalApiRequest and
/// the GmailApi handed to the base.
/// </summary>
public class GmailService : LocalApiService
{
    public GmailService(Initializer initializer) : base(initializer, new GmailApi())
    {
        Users = new UsersResource(this);
    }

    public override string Name => "gmail";

    protected override string DefaultBaseUri => "https://gmail.googleapis.com/";

    public virtual UsersResource Users { get; }

    public static class Scope
    {
        public const string GmailSettingsBasic = "https://www.googleapis.com/auth/gmail.settings.basic";
        public const string GmailSettingsSharing = "https://www.googleapis.com/auth/gmail.settings.sharing";
    }
}

public class UsersResource(IClientService service)
{
    public virtual MessagesResource Messages { get; } = new(service);

    public virtual LabelsResource Labels { get; } = new(service);

    public virtual SettingsResource Settings { get; } = new(service);

    public class MessagesResource(IClientService service)
    {
        public virtual ListRequest List(string userId) => new(service, userId);

        public virtual GetRequest Get(string userId, string id) => new(service, userId, id);

        public virtual SendRequest Send(Message body, string userId) => new(service, body, userId);

        public class ListRequest(IClientService service, string userId)
            : LocalApiRequest<ListMessagesResponse>(service, "GET", "gmail/v1/users/{userId}/messages")
        {
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; } = userId;

            [RequestParameter("q", RequestParameterType.Query)]
            public virtual string Q { get; set; }

            [RequestParameter("maxResults", RequestParameterType.Query)]
            public virtual long? MaxResults { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            [RequestParameter("includeSpamTrash", RequestParameterType.Query)]
            public virtual bool? IncludeSpamTrash { get; set; }
        }

        public class GetRequest(IClientService service, string userId, string id)
            : LocalApiRequest<Message>(service, "GET", "gmail/v1/users/{userId}/messages/{id}")
        {
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; } = userId;

            [RequestParameter("id", RequestParameterType.Path)]
            public virtual string Id { get; } = id;

            [RequestParameter("format", RequestParameterType.Query)]
            public virtual FormatEnum? Format { get; set; }

            [RequestParameter("metadataHeaders", RequestParameterType.Query)]
            public virtual Repeatable<string> MetadataHeaders { get; set; }

            public enum FormatEnum
            {
                [StringValue("full")] Full,
                [StringValue("metadata")] Metadata,
            }
        }

        public class SendRequest(IClientService service, Message body, string userId)
            : LocalApiRequest<Message>(service, "POST", "gmail/v1/users/{userId}/messages/send", body)
        {
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; } = userId;
        }
    }

    public class LabelsResource(IClientService service)
    {
        public virtual ListRequest List(string userId) => new(service, userId);

        public virtual GetRequest Get(string userId, string id) => new(service, userId, id);

        public virtual CreateRequest Create(Label body, string userId) => new(service, body, userId);

        public class ListRequest(IClientService service, string userId)
            : LocalApiRequest<ListLabelsResponse>(service, "GET", "gmail/v1/users/{userId}/labels")
        {
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; } = userId;
        }

        public class GetRequest(IClientService service, string userId, string id)
            : LocalApiRequest<Label>(service, "GET", "gmail/v1/users/{userId}/labels/{id}")
        {
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; } = userId;

            [RequestParameter("id", RequestParameterType.Path)]
            public virtual string Id { get; } = id;
        }

        public class CreateRequest(IClientService service, Label body, string userId)
            : LocalApiRequest<Label>(service, "POST", "gmail/v1/users/{userId}/labels", body)
        {
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; } = userId;
        }
    }

    public class SettingsResource(IClientService service)
    {
        public virtual SendAsResource SendAs { get; } = new(service);

        public virtual FiltersResource Filters { get; } = new(service);

        public virtual ForwardingAddressesResource ForwardingAddresses { get; } = new(service);

        public virtual DelegatesResource Delegates { get; } = new(service);

        /// <summary>
        /// In the real client each of these eight methods returns its own request class, such as
        /// GetAutoForwardingRequest or UpdatePopRequest. Here all of them return the shared
        /// SettingRequest, which varies only in verb, settings path segment and optional body, so
        /// code that names the real request types does not build against this stub.
        /// </summary>
        public virtual SettingRequest<AutoForwarding> GetAutoForwarding(string userId) => new(service, "GET", "autoForwarding", userId);

        public virtual SettingRequest<AutoForwarding> UpdateAutoForwarding(AutoForwarding body, string userId) => new(service, "PUT", "autoForwarding", userId, body);

        public virtual SettingRequest<PopSettings> GetPop(string userId) => new(service, "GET", "pop", userId);

        public virtual SettingRequest<PopSettings> UpdatePop(PopSettings body, string userId) => new(service, "PUT", "pop", userId, body);

        public virtual SettingRequest<ImapSettings> GetImap(string userId) => new(service, "GET", "imap", userId);

        public virtual SettingRequest<ImapSettings> UpdateImap(ImapSettings body, string userId) => new(service, "PUT", "imap", userId, body);

        public virtual SettingRequest<VacationSettings> GetVacation(string userId) => new(service, "GET", "vacation", userId);

        public virtual SettingRequest<VacationSettings> UpdateVacation(VacationSettings body, string userId) => new(service, "PUT", "vacation", userId, body);

        /// <summary>Reads or replaces one of the user's settings documents.</summary>
        public class SettingRequest<TSetting>(IClientService service, string method, string setting, string userId, TSetting body = null)
            : LocalApiRequest<TSetting>(service, method, "gmail/v1/users/{userId}/settings/" + setting, body)
            where TSetting : class
        {
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; } = userId;
        }

        public class SendAsResource(IClientService service)
        {
            /// <summary>
            /// The real client has separate GetRequest and UpdateRequest classes for sendAs. This
            /// stub gives both calls one SendAsRequest and leaves the body null for Get.
            /// </summary>
            public virtual SendAsRequest Get(string userId, string sendAsEmail) => new(service, "GET", userId, sendAsEmail);

            public virtual SendAsRequest Update(Data.SendAs body, string userId, string sendAsEmail) => new(service, "PUT", userId, sendAsEmail, body);

            public class SendAsRequest(IClientService service, string method, string userId, string sendAsEmail, Data.SendAs body = null)
                : LocalApiRequest<Data.SendAs>(service, method, "gmail/v1/users/{userId}/settings/sendAs/{sendAsEmail}", body)
            {
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; } = userId;

                [RequestParameter("sendAsEmail", RequestParameterType.Path)]
                public virtual string SendAsEmail { get; } = sendAsEmail;
            }
        }

        public class FiltersResource(IClientService service)
        {
            public virtual CreateRequest Create(Filter body, string userId) => new(service, body, userId);

            public class CreateRequest(IClientService service, Filter body, string userId)
                : LocalApiRequest<Filter>(service, "POST", "gmail/v1/users/{userId}/settings/filters", body)
            {
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; } = userId;
            }
        }

        public class ForwardingAddressesResource(IClientService service)
        {
            public virtual CreateRequest Create(ForwardingAddress body, string userId) => new(service, body, userId);

            public class CreateRequest(IClientService service, ForwardingAddress body, string userId)
                : LocalApiRequest<ForwardingAddress>(service, "POST", "gmail/v1/users/{userId}/settings/forwardingAddresses", body)
            {
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; } = userId;
            }
        }

        public class DelegatesResource(IClientService service)
        {
            public virtual ListRequest List(string userId) => new(service, userId);

            public virtual CreateRequest Create(Data.Delegate body, string userId) => new(service, body, userId);

            public class ListRequest(IClientService service, string userId)
                : LocalApiRequest<ListDelegatesResponse>(service, "GET", "gmail/v1/users/{userId}/settings/delegates")
            {
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; } = userId;
            }

            public class CreateRequest(IClientService service, Data.Delegate body, string userId)
                : LocalApiRequest<Data.Delegate>(service, "POST", "gmail/v1/users/{userId}/settings/delegates", body)
            {
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; } = userId;
            }
        }
    }
}
