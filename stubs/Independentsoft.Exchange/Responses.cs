// Stand-in for the responses and errors of Independentsoft.Exchange (an Exchange Web Services
// client), which no registry serves. Written from the calls this product's code makes.
namespace Independentsoft.Exchange
{
    public class Response
    {
        public ResponseCode ResponseCode { get; set; }

        public string MessageText { get; set; }
    }

    public class FindItemResponse : Response
    {
        public IList<Item> Items { get; set; } = new List<Item>();

        /// <summary>The offset the next page starts at.</summary>
        public int IndexedPagingOffset { get; set; }

        public bool IncludesLastItemInRange { get; set; } = true;
    }

    public class FindFolderResponse : Response
    {
        public IList<Folder> Folders { get; set; } = new List<Folder>();

        public int IndexedPagingOffset { get; set; }

        public bool IncludesLastItemInRange { get; set; } = true;
    }

    public class FindPeopleResponse : Response
    {
        public IList<Persona> Personas { get; set; } = new List<Persona>();
    }

    public class ItemInfoResponse : Response
    {
        public ItemId ItemId { get; set; }
    }

    public class CreateAttachmentResponse : Response
    {
        public AttachmentId AttachmentId { get; set; }
    }

    /// <summary>
    /// Carries no members in this stub, whereas an Exchange ExpandDL response lists the mailboxes
    /// of the distribution list.
    /// </summary>
    public class ExpandDistributionListResponse : Response
    {
    }

    public class GetServerTimeZonesResponse : Response
    {
        public IList<TimeZoneDefinition> TimeZoneDefinitions { get; set; } = new List<TimeZoneDefinition>();
    }

    public class GetUserConfigurationResponse : Response
    {
        public UserConfiguration UserConfiguration { get; set; }
    }

    public class ResolveNamesResponse : Response
    {
        public IList<Resolution> Resolutions { get; set; } = new List<Resolution>();
    }

    public class Resolution
    {
        public Mailbox Mailbox { get; set; }

        public Contact Contact { get; set; }
    }

    public class GetRoomListsResponse : Response
    {
        public IList<Mailbox> RoomLists { get; set; } = new List<Mailbox>();
    }

    public class GetRoomsResponse : Response
    {
        public IList<Mailbox> Rooms { get; set; } = new List<Mailbox>();
    }

    public class GetRulesResponse : Response
    {
        public IList<Rule> Rules { get; set; } = new List<Rule>();
    }

    public class RuleOperationResponse : Response
    {
    }

    public class OutOfOfficeResponse : Response
    {
        public OutOfOffice OutOfOffice { get; set; }
    }

    public class DelegateResponse : Response
    {
        public IList<DelegateUser> DelegateUsers { get; set; } = new List<DelegateUser>();
    }

    public class DelegateUserResponse : Response
    {
    }

    /// <summary>The response codes the callers tell apart (see ServiceRequestException.ResponseCode).</summary>
    public static class ServiceError
    {
        public const string ErrorServerBusy = "ErrorServerBusy";
        public const string ErrorADUnavailable = "ErrorADUnavailable";
        public const string InternalServerError = "InternalServerError";
        public const string ErrorBatchProcessingStopped = "ErrorBatchProcessingStopped";
        public const string ErrorImpersonationFailed = "ErrorImpersonationFailed";
        public const string ErrorMailboxStoreUnavailable = "ErrorMailboxStoreUnavailable";
    }

    /// <summary>An error the server answered a request with.</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, string responseCode) : base(message)
        {
            ResponseCode = responseCode;
            XmlMessage = "<m:ResponseCode>" + responseCode + "</m:ResponseCode><m:MessageText>" + System.Security.SecurityElement.Escape(message) + "</m:MessageText>";
        }

        public string ResponseCode { get; }

        /// <summary>The mailbox's primary address, when the error names one.</summary>
        public string PrimarySmtpAddress { get; set; }

        public string XmlMessage { get; }
    }
}
