#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using Microsoft.Graph.Models;
using NLog;

#endregion

namespace MelveVia.Migrate.Migration.Microsoft.Models.Email;

/// <summary>
///     Wrapper around Microsoft Graph Message that provides common mailbox extensions
///     and allows tracking of other properties during extraction.
/// </summary>
public partial class MsGraphMessage : IDisposable
{
    /// <summary>
    /// Extended property id in Graph's tag form; it must match the filter text in
    /// MessageClassExpand so the same property is requested and looked up.
    /// </summary>
    public const string MessageClassPropertyId = "String 0x001A";

    public const string SLASH_REPLACEMENT = "_";

    /// <summary>
    /// The wrapped message must not be null; RetrievedAt is stamped in UTC at wrap time, not at
    /// fetch time.
    /// </summary>
    public MsGraphMessage(Message message)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
        RetrievedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// $expand clause that asks Graph for only the message class single-value property, so a fetch
    /// does not pull every extended property.
    /// </summary>
    public static readonly string[] MessageClassExpand =
    [
        "singleValueExtendedProperties($filter=id eq 'String 0x001A')"
    ];

    /// <summary>
    /// $select list for a full message fetch. Any field left out here comes back null, and the
    /// matching wrapper property then reads as null.
    /// </summary>
    public static readonly string[] MailMessageSelect =
    [
        "id",
        "subject",
        "body",
        "bodyPreview",
        "from",
        "sender",
        "toRecipients",
        "ccRecipients",
        "bccRecipients",
        "replyTo",
        "sentDateTime",
        "receivedDateTime",
        "hasAttachments",
        "importance",
        "categories",
        "flag",
        "internetMessageHeaders",
        "conversationId",
        "isRead",
        "isDraft",
        "internetMessageId",
        "parentFolderId",
        "changeKey",
        "singleValueExtendedProperties",
        "multiValueExtendedProperties"
    ];

    /// <summary>
    /// Smaller $select for header-level listing; body, recipients other than from, and extended
    /// properties are not fetched, so their wrapper properties stay null.
    /// </summary>
    public static readonly string[] MinimumMessageHeaderPropertiesWithHeaders =
    [
        "hasAttachments",
        "sentDateTime",
        "receivedDateTime",
        "from",
        "subject",
        "isRead",
        "parentFolderId",
        "internetMessageHeaders"
    ];

    private static readonly Logger _logger = LogManager.GetLogger(nameof(MsGraphMessage));


    /// <summary>
    ///     The wrapped Microsoft Graph Message object
    /// </summary>
    public Message Message { get; set; }

    /// <summary>
    ///     Access to all additional properties properties (properties in Graph object for which the SDK does not yet have a
    ///     strongly typed counterpart) at a central place.
    /// </summary>
    public IDictionary<string, object> AdditionalData => Message?.AdditionalData;

    /// <summary>
    ///     Gets or sets the raw MIME content bytes of the message (for small messages)
    /// </summary>
    public byte[] MimeContentBytes { get; set; }

    /// <summary>
    ///     Gets or sets the MIME stream for large messages (if available)
    /// </summary>
    public Stream MimeStream { get; set; }

    public string MimeTempFilePath { get; set; }

    /// <summary>
    ///     Gets a value indicating whether this message contains large MIME content
    /// </summary>
    public bool HasLargeMimeContent => MimeStream != null && MimeContentBytes == null;

    /// <summary>
    ///     Gets or sets when this message was retrieved from mailbox
    /// </summary>
    public DateTime RetrievedAt { get; set; }

    #region Extensions // Any extension methods that simplify work on Graph Messages

    /// <summary>
    ///     Gets the unique identifier for the message
    /// </summary>
    public string Id => Message?.Id;

    /// <summary>
    ///     Gets a preview of the message body
    /// </summary>
    public string BodyPreview => Message?.BodyPreview;

    /// <summary>
    ///     Gets the subject of the message
    /// </summary>
    public string Subject => Message?.Subject;

    /// <summary>
    ///     Gets the received date and time
    /// </summary>
    public DateTimeOffset? ReceivedDateTime => Message?.ReceivedDateTime;

    /// <summary>
    ///     Gets the sent date and time
    /// </summary>
    public DateTimeOffset? SentDateTime => Message?.SentDateTime;

    /// <summary>
    ///     Gets the created date and time
    /// </summary>
    public DateTimeOffset? CreatedDateTime => Message?.CreatedDateTime;

    /// <summary>
    ///     Gets the last modified date and time
    /// </summary>
    public DateTimeOffset? LastModifiedDateTime => Message?.LastModifiedDateTime;

    /// <summary>
    ///     Gets the sender of the message
    /// </summary>
    public Recipient From => Message?.From;

    /// <summary>
    ///     Gets the sender of the message (if different from From)
    /// </summary>
    public Recipient Sender => Message?.Sender;

    /// <summary>
    ///     Gets the list of recipients in the To field
    /// </summary>
    public IList<Recipient> ToRecipients => Message?.ToRecipients;

    /// <summary>
    ///     Gets the list of recipients in the Cc field
    /// </summary>
    public IList<Recipient> CcRecipients => Message?.CcRecipients;

    /// <summary>
    ///     Gets the list of recipients in the Bcc field
    /// </summary>
    public IList<Recipient> BccRecipients => Message?.BccRecipients;

    /// <summary>
    ///     Gets the list of recipients in the ReplyTo field
    /// </summary>
    public IList<Recipient> ReplyTo => Message?.ReplyTo;

    /// <summary>
    ///     Gets the importance level of the message
    /// </summary>
    public global::Microsoft.Graph.Models.Importance? Importance => Message?.Importance;

    /// <summary>
    ///     Gets whether the message has been read
    /// </summary>
    public bool? IsRead => Message?.IsRead;

    /// <summary>
    ///     Gets whether the message is a draft
    /// </summary>
    public bool? IsDraft => Message?.IsDraft;

    /// <summary>
    ///     Gets whether the message has attachments
    /// </summary>
    public bool? HasAttachments => Message?.HasAttachments;

    /// <summary>
    ///     Gets the internet message ID
    /// </summary>
    public string InternetMessageId => Message?.InternetMessageId;

    /// <summary>
    ///     Gets the conversation ID
    /// </summary>
    public string ConversationId => Message?.ConversationId;

    /// <summary>
    ///     Gets the ID of the parent folder
    /// </summary>
    public string ParentFolderId => Message?.ParentFolderId;

    /// <summary>
    ///     Gets the categories of the message
    /// </summary>
    public IList<string> Categories => Message?.Categories;

    /// <summary>
    ///     Gets the flag status of the message
    /// </summary>
    public FollowupFlag Flag => Message?.Flag;

    /// <summary>
    ///     Gets the internet message headers
    /// </summary>
    public IList<InternetMessageHeader> InternetMessageHeaders => Message?.InternetMessageHeaders;

    /// <summary>
    ///     Gets the attachments of the message
    /// </summary>
    public IList<Attachment> Attachments => Message?.Attachments;

    /// <summary>
    ///     Gets the change key of the message
    /// </summary>
    public string ChangeKey => Message?.ChangeKey;

    private IList<SingleValueLegacyExtendedProperty> GetSingleValueExtendedProperties()
    {
        return Message?.SingleValueExtendedProperties;
    }

    /// <summary>
    ///     Gets the multi value extended properties
    /// </summary>
    private IList<MultiValueLegacyExtendedProperty> GetMultiValueExtendedProperties()
    {
        return Message?.MultiValueExtendedProperties;
    }

    /// <summary>
    ///     Gets the extensions of the message
    /// </summary>
    private IList<Extension> GetExtensions()
    {
        return Message?.Extensions;
    }

    #endregion Extensions

    #region Helper Methods

    /// <summary>
    ///     Checks if the message contains S/MIME signatures
    /// </summary>
    /// <returns>Detailed detection result</returns>
    public SmimeDetectionResult IsSmimeDetected()
    {
        return SmimeDetectionResult.Create(this);
    }

    /// <summary>
    ///     Gets the sender's email address
    /// </summary>
    /// <returns>Sender email address or empty string if not available</returns>
    public string GetSenderEmail()
    {
        // From wins over Sender; an empty string, never null, is returned when neither has an
        // address.
        return From?.EmailAddress?.Address ??
               Sender?.EmailAddress?.Address ??
               "";
    }

    /// <summary>
    ///     Gets the sender's display name
    /// </summary>
    /// <returns>Sender display name or email address</returns>
    public string GetSenderName()
    {
        // Falls back to the address, so with no names and no addresses this returns an empty
        // string.
        return From?.EmailAddress?.Name ??
               Sender?.EmailAddress?.Name ??
               GetSenderEmail();
    }

    /// <summary>
    ///     Gets all recipient email addresses
    /// </summary>
    /// <returns>List of all recipient email addresses</returns>
    public IEnumerable<string> GetAllRecipientEmails()
    {
        // Order is To, then Cc, then Bcc; recipients without an address are dropped rather than
        // returned as null.
        var recipients = new List<string>();

        // Add To recipients
        if (ToRecipients != null)
        {
            var toAddresses = ToRecipients
                .Where(x => x.EmailAddress?.Address != null)
                .Select(x => x.EmailAddress.Address);
            recipients.AddRange(toAddresses);
        }

        // Add Cc recipients
        if (CcRecipients != null)
        {
            var ccAddresses = CcRecipients
                .Where(x => x.EmailAddress?.Address != null)
                .Select(x => x.EmailAddress.Address);
            recipients.AddRange(ccAddresses);
        }

        // Add Bcc recipients
        if (BccRecipients != null)
        {
            var bccAddresses = BccRecipients
                .Where(x => x.EmailAddress?.Address != null)
                .Select(x => x.EmailAddress.Address);
            recipients.AddRange(bccAddresses);
        }

        return recipients.Distinct();
    }

    /// <summary>
    ///     Gets a specific internet message header value
    /// </summary>
    /// <param name="headerName">Name of the header to retrieve</param>
    /// <returns>Header value or null if not found</returns>
    public string GetHeaderValue(string headerName)
    {
        if (InternetMessageHeaders == null)
        {
            return null;
        }

        // The header name match ignores case, and only the first header of that name is returned,
        // so repeated headers such as Received give just one value.
        var header =
            InternetMessageHeaders.FirstOrDefault(x =>
                string.Equals(x.Name, headerName, StringComparison.OrdinalIgnoreCase));
        return header?.Value;
    }

    /// <summary>
    ///     Checks if the message has recipients
    /// </summary>
    /// <returns>True if message has any recipients</returns>
    public bool HasRecipients()
    {
        // Counts list entries, not addresses, so a recipient with no address still makes this
        // true.
        return ToRecipients?.Count > 0 || CcRecipients?.Count > 0 || BccRecipients?.Count > 0;
    }

    /// <summary>
    ///     Gets the total number of recipients
    /// </summary>
    /// <returns>Total count of all recipients</returns>
    public int GetTotalRecipientCount()
    {
        var toCount = ToRecipients?.Count ?? 0;
        var ccCount = CcRecipients?.Count ?? 0;
        var bccCount = BccRecipients?.Count ?? 0;
        // Raw sum with no de-duplication; an address in both To and Cc counts twice, so this can
        // exceed the count from GetAllRecipientEmails.
        return toCount + ccCount + bccCount;
    }

    #endregion Helper Methods

    /// <summary>
    ///     Extracts the X-Priority header value from the message
    /// </summary>
    private static string GetPriorityHeaderValue(MsGraphMessage x)
    {
        // Assumes every header has a non-null Name; a null Name throws here, unlike
        // GetHeaderValue, which uses string.Equals.
        var priorityHeader = x.InternetMessageHeaders?.FirstOrDefault(m =>
            m.Name.Equals("X-Priority", StringComparison.OrdinalIgnoreCase));

        return priorityHeader?.Value;
    }

    private static void ProcessMessageClassProperties(Configuration configuration, MsGraphMessage msGraphMessage,
        IInternalMailMessage internalMessage)
    {
        // Any failure while copying properties is logged as a warning and swallowed, so the
        // migration of the message goes on with whatever was already added.
        try
        {
            // Returns early only when all three collections are null or empty. Extensions are
            // checked here but never copied below.
            if ((msGraphMessage.GetMultiValueExtendedProperties() == null ||
                 !msGraphMessage.GetMultiValueExtendedProperties().Any()) &&
                ((msGraphMessage.GetSingleValueExtendedProperties() == null ||
                  !msGraphMessage.GetSingleValueExtendedProperties().Any()) &&
                 (msGraphMessage.GetExtensions() == null || !msGraphMessage.GetExtensions().Any())))
            {
                return;
            }

            // Handle single-value properties
            ProcessSingleValueExtendedProperties(configuration, msGraphMessage.GetSingleValueExtendedProperties(),
                internalMessage);

            ProcessMultiValueExtendedProperties(configuration, msGraphMessage.GetMultiValueExtendedProperties(),
                internalMessage);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Error processing custom properties: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Copies only properties listed in configuration.ExtendedMapiProperties. A property is matched
    /// on Guid, ignoring case, and on Name and Type, both case-sensitive.
    /// </summary>
    private static void ProcessSingleValueExtendedProperties(Configuration configuration,
        IList<SingleValueLegacyExtendedProperty> singleValueProperties, IInternalMailMessage internalMessage)
    {
        if (singleValueProperties == null || !singleValueProperties.Any())
        {
            return;
        }

        foreach (var prop in singleValueProperties)
        {
            // Parse the property ID into an ExtendedMapiPropertyName
            var mapiMemberName = ParseSinglePropertyId(prop.Id);

            if (mapiMemberName == null)
            {
                // skip this property because its ID could not be parsed
                continue;
            }

            var found = configuration.ExtendedMapiProperties.FirstOrDefault(x =>
                x.Guid.Equals(mapiMemberName.Guid, StringComparison.OrdinalIgnoreCase) &&
                x.Name.Equals(mapiMemberName.Name) && x.Type.Equals(mapiMemberName.Type));
            if (found is null)
            {
                // skip this property because it was not found in the project configuration (Configuration.ExtendedMapiProperties)
                continue;
            }

            // Check if this property was already processed
            var alreadyExists = internalMessage.ExtendedMapiProperties.Any(x =>
                x.PropertyName.Guid.Equals(mapiMemberName.Guid, StringComparison.OrdinalIgnoreCase) &&
                x.PropertyName.Name.Equals(mapiMemberName.Name));

            if (!alreadyExists)
            {
                _logger.Debug("Migrating property {0}", mapiMemberName.Name);

                // Save as custom property
                internalMessage.ExtendedMapiProperties.Add(new ExtendedMapiProperty
                {
                    PropertyName = new ExtendedMapiPropertyName
                    {
                        Guid = mapiMemberName.Guid,
                        Name = mapiMemberName.Name,
                        Type = mapiMemberName.Type
                    },
                    Value = prop.Value
                });
            }
        }
    }

    /// <summary>
    /// Expects "&lt;type&gt; {&lt;guid&gt;} Name &lt;name&gt;", e.g. "String {guid} Name Foo Bar"
    /// gives Type "String", Name "Foo Bar". Ids with fewer than four space-separated parts, such as
    /// MessageClassPropertyId, return null.
    /// </summary>
    private static ExtendedMapiPropertyName ParseSinglePropertyId(string Id)
    {
        try
        {
            var parts = Id.Split(' ');
            if (parts.Length < 4)
            {
                return null;
            }

            var mapiMemberPropertyType = parts[0];
            var mapiMemberGuid = parts[1].Trim('{', '}');
            var mapiMemberNameTag = parts[2];
            // Names may contain spaces, so all parts from the fourth on are joined back together.
            var mapiMemberName = string.Join(" ", parts.Skip(3));


            return new ExtendedMapiPropertyName
            {
                Type = mapiMemberPropertyType,
                Name = mapiMemberNameTag == "Name" ? mapiMemberName : null,
                Guid = mapiMemberGuid
            };
        }
        catch (Exception ex)
        {
            // A null Id throws on Split and ends up here, giving null instead of stopping the
            // loop.
            _logger.Warn(ex, "Failed to parse single-value property ID: {0}", Id);
            return null;
        }
    }

    private static void ProcessMultiValueExtendedProperties(Configuration configuration,
        IList<MultiValueLegacyExtendedProperty> multiValueProperties, IInternalMailMessage internalMessage)
    {
        if (multiValueProperties == null || !multiValueProperties.Any())
        {
            return;
        }

        foreach (var prop in multiValueProperties)
        {
            // Parse the property ID into an ExtendedMapiPropertyName
            var mapiMemberName = ParseSinglePropertyId(prop.Id);

            if (mapiMemberName == null)
            {
                // skip this property because its ID could not be parsed
                continue;
            }

            var found = configuration.ExtendedMapiProperties.FirstOrDefault(x =>
                x.Guid.Equals(mapiMemberName.Guid, StringComparison.OrdinalIgnoreCase) &&
                x.Name.Equals(mapiMemberName.Name) && x.Type.Equals(mapiMemberName.Type));
            if (found is null)
            {
                // skip this property because it was not found in the project configuration (Configuration.ExtendedMapiProperties)
                continue;
            }

            // Check if this property was already processed
            var alreadyExists = internalMessage.ExtendedMapiProperties.Any(x =>
                x.PropertyName.Guid.Equals(mapiMemberName.Guid, StringComparison.OrdinalIgnoreCase) &&
                x.PropertyName.Name.Equals(mapiMemberName.Name));

            if (!alreadyExists)
            {
                _logger.Debug("Migrating property {0}", mapiMemberName.Name);

                // Save as custom property
                internalMessage.ExtendedMapiProperties.Add(new ExtendedMapiProperty
                {
                    PropertyName = new ExtendedMapiPropertyName
                    {
                        Guid = mapiMemberName.Guid,
                        Name = mapiMemberName.Name,
                        Type = mapiMemberName.Type
                    },
                    Value = prop.Value
                });
            }
        }
    }

    private static bool IsMailFolder(MsGraphEnumUtil.WellKnownFolderType folderType)
    {
        // Only these four well-known types count as mail folders; all other types give false.
        return (folderType == MsGraphEnumUtil.WellKnownFolderType.ArchiveFolder
                || folderType == MsGraphEnumUtil.WellKnownFolderType.InboxFolder
                || folderType == MsGraphEnumUtil.WellKnownFolderType.SentItemsFolder
                || folderType == MsGraphEnumUtil.WellKnownFolderType.DeletedItemsFolder);
    }
}
