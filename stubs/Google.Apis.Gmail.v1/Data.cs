// Stands in for the data classes of the Gmail API client (package Google.Apis.Gmail.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Gmail.v1.Data;

// Its JSON names are the API's, as callers that serialize it themselves (the mail upload's
// metadata) write it.
public class Message : IDirectResponseSchema
{
    [Newtonsoft.Json.JsonProperty("id")]
    public virtual string Id { get; set; }

    [Newtonsoft.Json.JsonProperty("threadId")]
    public virtual string ThreadId { get; set; }

    [Newtonsoft.Json.JsonProperty("labelIds")]
    public virtual IList<string> LabelIds { get; set; }

    [Newtonsoft.Json.JsonProperty("raw")]
    public virtual string Raw { get; set; }

    public virtual int? SizeEstimate { get; set; }

    public virtual long? InternalDate { get; set; }

    public virtual MessagePart Payload { get; set; }

    public virtual string ETag { get; set; }
}

public class MessagePart : IDirectResponseSchema
{
    public virtual IList<MessagePartHeader> Headers { get; set; }

    public virtual MessagePartBody Body { get; set; }

    public virtual string ETag { get; set; }
}

public class MessagePartHeader : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class MessagePartBody : IDirectResponseSchema
{
    public virtual string Data { get; set; }

    public virtual string ETag { get; set; }
}

public class Label : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Name { get; set; }

    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class ListMessagesResponse : IDirectResponseSchema
{
    public virtual IList<Message> Messages { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual long? ResultSizeEstimate { get; set; }

    public virtual string ETag { get; set; }
}

public class ListLabelsResponse : IDirectResponseSchema
{
    public virtual IList<Label> Labels { get; set; }

    public virtual string ETag { get; set; }
}

public class VacationSettings : IDirectResponseSchema
{
    public virtual bool? EnableAutoReply { get; set; }

    public virtual long? StartTime { get; set; }

    public virtual long? EndTime { get; set; }

    public virtual string ResponseSubject { get; set; }

    public virtual string ResponseBodyPlainText { get; set; }

    public virtual string ResponseBodyHtml { get; set; }

    public virtual bool? RestrictToContacts { get; set; }

    public virtual bool? RestrictToDomain { get; set; }

    public virtual string ETag { get; set; }
}

public class SendAs : IDirectResponseSchema
{
    public virtual string Signature { get; set; }

    public virtual string ETag { get; set; }
}

public class PopSettings : IDirectResponseSchema
{
    public virtual string AccessWindow { get; set; }

    public virtual string Disposition { get; set; }

    public virtual string ETag { get; set; }
}

public class ImapSettings : IDirectResponseSchema
{
    public virtual bool? Enabled { get; set; }

    public virtual bool? AutoExpunge { get; set; }

    public virtual string ExpungeBehavior { get; set; }

    public virtual int? MaxFolderSize { get; set; }

    public virtual string ETag { get; set; }
}

public class AutoForwarding : IDirectResponseSchema
{
    public virtual bool? Enabled { get; set; }

    public virtual string EmailAddress { get; set; }

    public virtual string Disposition { get; set; }

    public virtual string ETag { get; set; }
}

public class Filter : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual FilterCriteria Criteria { get; set; }

    public virtual FilterAction Action { get; set; }

    public virtual string ETag { get; set; }
}

public class FilterCriteria : IDirectResponseSchema
{
    public virtual string From { get; set; }

    public virtual string To { get; set; }

    public virtual string Subject { get; set; }

    public virtual string Query { get; set; }

    public virtual string NegatedQuery { get; set; }

    public virtual bool? HasAttachment { get; set; }

    public virtual string ETag { get; set; }
}

public class FilterAction : IDirectResponseSchema
{
    public virtual IList<string> AddLabelIds { get; set; }

    public virtual IList<string> RemoveLabelIds { get; set; }

    public virtual string ETag { get; set; }
}

public class ForwardingAddress : IDirectResponseSchema
{
    public virtual string ForwardingEmail { get; set; }

    public virtual string ETag { get; set; }
}

public class Delegate : IDirectResponseSchema
{
    public virtual string DelegateEmail { get; set; }

    public virtual string ETag { get; set; }
}

public class ListDelegatesResponse : IDirectResponseSchema
{
    public virtual IList<Delegate> Delegates { get; set; }

    public virtual string ETag { get; set; }
}
