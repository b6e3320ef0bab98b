/*
 * Converts Exchange Web Services items into the migration's internal mail messages and turns
 * internal messages back into Exchange objects for import. On export, CreateMailMessage picks one
 * of four ways to fill the message: header fields only, a rehydrated archive stub, the original
 * MIME bytes kept unparsed, or parsed MIME with a fallback date. It then derives flags from the
 * source folder and adds labels and categories. CreateMailMessageFromAppointment does the same job
 * for calendar items. On import, CreateExchangeMessage and CreateExchangeWsMailMessage rebuild
 * item class, importance, read and draft flags, categories, follow-up status and extended MAPI
 * properties, and add a MetadataId property. Extended properties travel only when they match an
 * entry in configuration, keyed by set GUID, name and type.
 */
using System.Text;
using System.Diagnostics;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;

using Configuration = MelveVia.Migrate.Migration.Core.Configuration;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;
using MailMessage = MelveVia.Migrate.Migration.ExchangeWS.MailMessage;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;
using ExchangeMessage = Independentsoft.Exchange.Message;
using ExchangeAppointment = Independentsoft.Exchange.Appointment;
using Importance = Independentsoft.Exchange.Importance;
using FolderId = Independentsoft.Exchange.FolderId;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Only instance state is one held Exchange message, set and read through SetMessage and
/// GetMessage; the record key and item counter go to the AttachmentCollector base.
/// </summary>
sealed class ExchangeItemMapper : AttachmentCollector
{
    /// <summary>
    /// Nothing in this class reads it except GetMessage, so it holds whatever SetMessage last
    /// stored, or null.
    /// </summary>
    private ExchangeMessage _message;

    static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("MigrationItemExchangeWS");

    public ExchangeItemMapper(string recordKey, int itemCounter) : base(recordKey, itemCounter)
    {
    }

    public ExchangeMessage GetMessage()
    {
        return _message;
    }

    public void SetMessage(ExchangeMessage value)
    {
        _message = value;
    }

    /// <summary>
    /// Id and MessageId both start as the caller's id; only the header-only branch replaces
    /// MessageId with the Internet message id.
    /// </summary>
    public static IInternalMailMessage CreateMailMessage(
        Configuration config,
        ExchangeMessage message,
        ExchangeFolder sourceFolder,
        ExchangeCategoryManager categoryManager,
        string id,
        string userId,
        bool skipStubRehydration)
    {
        IInternalMailMessage msg = MailMessageFactory.Create(config, userId);
        msg.Id = id;
        msg.MessageId = id;
        msg.UserId = userId;

        // Must run before rehydration, because TryRehydrateA2AStub sends
        // msg.ExtendedMapiProperties to the stub service, and these are filled here.
        SetMessageProperties(config, message, userId, msg);

        // Header-only mode copies envelope fields and never touches MIME content; the category and
        // attachment steps further down are skipped for it too.
        if (config.MessageHeadersOnly)
        {
            msg.MessageId = message.InternetMessageId;
            msg.AddHeaderField("In-Reply-To", message.InReplyTo);

            msg.FromAddress = message.From.EmailAddress;
            msg.FromName = message.From.Name;
            msg.Subject = message.Subject;
            msg.EmailDate = message.ReceivedTime;

            foreach (var rec in message.ToRecipients)
                msg.AddTo(rec.Name, rec.EmailAddress);

            foreach (var rec in message.CcRecipients)
                msg.AddCC(rec.Name, rec.EmailAddress);

            foreach (var rec in message.BccRecipients)
                msg.AddBcc(rec.Name, rec.EmailAddress);
        }
        else if (skipStubRehydration || !TryRehydrateA2AStub(config, userId, msg, message.ItemClass))
        {
            // Reached when rehydration was skipped, or was tried and failed. S/MIME notes are kept
            // as unparsed bytes when configured, so the signed or encrypted body keeps its exact
            // bytes. Skipping rehydration also forces opaque preservation, whatever the item
            // class.
            if (config.ExchangeWsMigrateSmimeUnmodified &&
                "IPM.Note.SMIME".Equals(message.ItemClass, StringComparison.OrdinalIgnoreCase))
            {
                PreserveOpaqueMimeContent(message, msg);
            }
            else if (skipStubRehydration)
                PreserveOpaqueMimeContent(message, msg);
            else
            {
                // Normal path: the MIME is parsed into the message. The success flag returned by
                // SetFromMimeBytes is ignored here, unlike in TryRehydrateA2AStub.
                msg.SetFromMimeBytes(message.MimeContent.Bytes);

                // A missing, unparseable, epoch-or-earlier, or more-than-one-day-ahead Date header
                // triggers a fallback to Exchange's own timestamps.
                if (!HasCredibleMimeDate(msg))
                {
                    var trustedReceivedUtc = TryGetTrustedReceivedUtc(message);

                    // Default means neither ReceivedTime nor SentTime was plausible; the message
                    // then keeps whatever date the MIME parse left.
                    if (trustedReceivedUtc != default)
                    {
                        // Header date and InternalDate are both set, so the message shows the same
                        // time everywhere.
                        msg.SetDate(trustedReceivedUtc, null);
                        msg.InternalDate = trustedReceivedUtc;

                        Logger.Warn(
                            "Exchange WS message {0} has no credible RFC822 Date header. Using trusted Exchange metadata date {1:O}.",
                            id,
                            trustedReceivedUtc);
                    }
                }
            }
        }

        // Folder type drives all the placement flags. Junk counts as trash, and Inbox and
        // OtherInbox both count as inbox.
        msg.IsRead = message.IsRead;
        msg.IsDraft = sourceFolder.FolderType == BasicFolderType.Drafts;
        msg.IsSent = sourceFolder.FolderType == BasicFolderType.SentItems;
        msg.IsTrash = sourceFolder.FolderType == BasicFolderType.DeletedItems || sourceFolder.FolderType == BasicFolderType.Junk;
        // Items from Recoverable Items are marked only when configuration sends them to a Google
        // Workspace label; otherwise the flag stays false even for that folder.
        msg.IsRecoverableItem = config.ExchangeWsRecoverableItemsDestination
            == RecoverableItemsDestination.GoogleWorkspaceLabel
            && sourceFolder.FolderType == BasicFolderType.RecoverableItems;
        msg.IsInbox = sourceFolder.FolderType == BasicFolderType.Inbox || sourceFolder.FolderType == BasicFolderType.OtherInbox;
        // High importance becomes a flag here, and the import builders below map IsFlagged back to
        // High.
        msg.IsFlagged = message.Importance == Importance.High;
        msg.FolderName = sourceFolder.Name;

        if (!config.MessageHeadersOnly)
        {
            foreach (var label in message.Categories)
            {
                msg.AddLabel(label);
                // Every category becomes a label. A colored category is added only when a manager
                // exists, returns a dictionary and knows the name; the dictionary is fetched up to
                // three times per label.
                if (categoryManager != null && categoryManager.GetCategories() != null && categoryManager.GetCategories().ContainsKey(label))
                {
                    msg.Categories.Add(new ColoredCategory { Name = label, ColorIndex = categoryManager.GetCategories()[label].Color });
                }
            }

            // When attachments are not migrated they are dropped. The optional modified-messages
            // label is added first, and only when one is configured and non-empty.
            if (!config.MigrateAttachments)
            {

                if (config.LabelModifiedMessages && !string.IsNullOrEmpty(config.ModifiedMessagesLabel))
                {
                    msg.AddLabel(config.ModifiedMessagesLabel);
                }

                msg.DropAttachments();
            }
        }

        return msg;
    }

    /// <summary>
    /// True if the RFC822 <c>Date</c> header was present (after parsing) and is plausible (epoch .. ~now+1 day).
    /// Malformed, empty, missing, or out-of-range values are not credible.
    /// </summary>
    private static bool HasCredibleMimeDate(IInternalMailMessage msg)
    {
        // Reads the header from the already parsed message. A Date that parses to the Unix epoch
        // counts as not credible, because the epoch fails the lower bound.
        var str = msg.GetHeaderField("Date");

        if (string.IsNullOrWhiteSpace(str))
            return false;

        DateTime? parsed;

        if (!Rfc822DateParser.TryParse(str, out parsed) || !parsed.HasValue)
            return false;

        // The upper bound is now plus one day, so slightly future-dated mail still passes.
        return IsPlausibleEmailDateUtc(parsed.Value, DateTime.UtcNow.AddDays(1));
    }

    /// <summary>
    /// Rejects Unix epoch defaults and implausible future/past values. <paramref name="utcDate"/> must be UTC kind.
    /// </summary>
    private static bool IsPlausibleEmailDateUtc(DateTime utcDate, DateTime maxAllowedUtc)
    {
        // Both bounds are strict in the rejecting direction: exactly the epoch is rejected, while
        // exactly maxAllowedUtc is accepted.
        if (utcDate <= DateTimeUtility.EpochTime)
            return false;

        if (utcDate > maxAllowedUtc)
            return false;

        return true;
    }

    /// <summary>
    /// Best effort date from non-MIME Exchange item fields.
    /// </summary>
    private static DateTime TryGetTrustedReceivedUtc(ExchangeMessage exchangeMessage)
    {
        // Picks the earlier of the plausible ReceivedTime and SentTime. For example, if sent is
        // one hour before received and both are plausible, SentTime is returned. If only one is
        // plausible, that one is returned.
        var now = DateTime.UtcNow;
        var maxAllowed = now.AddDays(1);
        var fallback = default(DateTime);

        foreach (var utc in new[] { exchangeMessage.ReceivedTime, exchangeMessage.SentTime })
        {
            if (!IsPlausibleEmailDateUtc(utc, maxAllowed))
                continue;

            // default(DateTime) doubles as the "nothing chosen yet" marker and as the "no usable
            // date" result checked by the caller.
            if (fallback == default || utc < fallback)
                fallback = utc;
        }

        return fallback;
    }

    /// <summary>
    /// Builds a mail message from a calendar item. The appointment's full MIME text becomes the
    /// body, and organizer and attendees become sender and recipients.
    /// </summary>
    public static IInternalMailMessage CreateMailMessageFromAppointment(
        Configuration config,
        ExchangeAppointment appointment,
        ExchangeFolder sourceFolder,
        ExchangeService exchangeService,
        string id,
        string userId)
    {
        var item = MailMessageFactory.Create(config, userId);
        item.Id = id;
        item.MessageId = id;
        item.UserId = userId;

        // The MIME bytes are decoded with the character set Exchange declares.
        // Encoding.GetEncoding throws for an unknown name, and that exception is not caught here.
        var charset = Encoding.GetEncoding(appointment.MimeContent.CharacterSet);
        item.Body = charset.GetString(appointment.MimeContent.Bytes);
        // InternalDate comes from the item's creation time, while the visible email date is the
        // meeting start.
        item.InternalDate = appointment.CreatedTime;
        item.ExchangeMessageClass = appointment.ItemClass;
        item.FolderName = sourceFolder.Name;
        item.Subject = appointment.Subject;
        item.EmailDate = appointment.StartTime;
        // Set unconditionally here, unlike CreateMailMessage, which also checks configuration and
        // folder type.
        item.IsRecoverableItem = true;

        // The organizer address is lowercased. A missing or empty name falls back to that address,
        // and with no organizer address both fields become empty strings.
        if (appointment.Organizer?.EmailAddress != null)
        {
            item.FromAddress = appointment.Organizer.EmailAddress.ToLowerInvariant();
            item.FromName = string.IsNullOrEmpty(appointment.Organizer.Name) ? item.FromAddress : appointment.Organizer.Name;
        }
        else
        {
            item.FromName = string.Empty;
            item.FromAddress = string.Empty;
        }

        // Required attendees become To recipients. Null entries and entries without an address are
        // skipped, and a null name falls back to the lowercased address.
        foreach (var recipient in appointment.RequiredAttendees)
        {
            if (recipient == null) continue;
            if (recipient.Mailbox?.EmailAddress != null)
            {
                item.AddTo(
                    recipient.Mailbox.Name ?? recipient.Mailbox.EmailAddress.ToLowerInvariant(),
                    recipient.Mailbox.EmailAddress.ToLowerInvariant());
            }
        }

        // Optional attendees are also added as To; the message does not separate them from
        // required ones.
        foreach (var recipient in appointment.OptionalAttendees)
        {
            if (recipient == null) continue;
            if (recipient.Mailbox?.EmailAddress != null)
            {
                item.AddTo(
                    recipient.Mailbox.Name ?? recipient.Mailbox.EmailAddress.ToLowerInvariant(),
                    recipient.Mailbox.EmailAddress.ToLowerInvariant());
            }
        }

        // With attachment migration on, each collected attachment is added under its file name
        // with its content.
        if (config.MigrateAttachments)
        {
            var attachments = EnumerateAttachments(
                config, appointment, exchangeService, null, userId);

            foreach (var itemDocBody in attachments)
            {
                item.AddDataAttachment(itemDocBody.FileName, itemDocBody.Content);
            }
        }

        return item;
    }

    /// <summary>
    /// Tried only when both the URI and API key are configured. False comes back when either is
    /// missing, the service returns null, or SetFromMimeBytes rejects the bytes. On false the
    /// caller falls back to the item's own MIME. The email argument receives the caller's userId.
    /// </summary>
    private static bool TryRehydrateA2AStub(Configuration config, string email, IInternalMailMessage msg, string itemClass)
    {
        if (!string.IsNullOrEmpty(config.ExchangeWsArchive2AnywhereUri) &&
            !string.IsNullOrEmpty(config.ExchangeWsArchive2AnywhereApiKey))
        {
            var rehydratedBytes = StubRehydrationShared.RehyrateA2AStub(
                email,
                config.ExchangeWsArchive2AnywhereUri,
                config.ExchangeWsArchive2AnywhereApiKey,
                config.ExchangeWsArchive2AnywhereTimeout,
                config.ExchangeWsArchive2AnywhereRetry,
                msg.ExtendedMapiProperties,
                itemClass,
                config.ExchangeWsArchive2AnywhereType);

            if (rehydratedBytes != null)
            {
                return msg.SetFromMimeBytes(rehydratedBytes);
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the original MIME bytes as they are, without parsing them.
    /// </summary>
    private static void PreserveOpaqueMimeContent(ExchangeMessage exchangeMessage, IInternalMailMessage msg)
    {
        // ExchangeMessageClass is stored so CreateExchangeMessage can restore the same item class
        // on import; InternalDate comes from SentTime, not ReceivedTime.
        msg.Rfc822Message = exchangeMessage.MimeContent.Bytes;
        msg.InternalDate = exchangeMessage.SentTime;
        msg.ExchangeMessageClass = exchangeMessage.ItemClass;
    }

    /// <summary>
    /// Copies the configured extended MAPI properties of the Exchange item to the message.
    /// </summary>
    private static void SetMessageProperties(
        Configuration config,
        ExchangeMessage message,
        string email,
        IInternalMailMessage msg)
    {
        // Any exception stops the loop and is logged as a warning. Properties already copied stay
        // on the message, and later ones are lost.
        try
        {
            if (message.ExtendedProperties != null && message.ExtendedProperties.Count > 0)
            {
                foreach (var prop in message.ExtendedProperties)
                {
                    // A property path is tried as a custom name (GUID set) first. Only when that
                    // cast fails is it tried as a standard named property, so at most one branch
                    // runs per property.
                    var cpn = prop.PropertyPath as CustomPropertyName;

                    PropertyName pn = null;

                    if (cpn == null)
                    {
                        pn = prop.PropertyPath as PropertyName;
                    }

                    if (cpn != null)
                    {
                        // A configured entry matches when its GUID is equal ignoring case, its
                        // name is equal case-sensitively, and its type string equals the property
                        // type's name.
                        if (config.ExtendedMapiProperties.Exists((gi) =>
                        {
                            if (gi.Guid.Equals(cpn.Set, StringComparison.OrdinalIgnoreCase) &&
                                gi.Name.Equals(cpn.Name))
                            {
                                return gi.Type.Equals(cpn.Type.ToString());
                            }

                            return false;
                        }))
                        {
                            // Duplicates are detected by GUID and name only, so the first
                            // occurrence wins even if a later one has another type.
                            if (!msg.ExtendedMapiProperties.Exists((emp) =>
                                emp.PropertyName.Guid.Equals(cpn.Set, StringComparison.OrdinalIgnoreCase) && emp.PropertyName.Name.Equals(cpn.Name)))
                            {
                                //there is no exist this custom property;
                                Logger.Debug("Migrating {0} extended MAPI property.", cpn.Name);

                                msg.ExtendedMapiProperties.Add(new ExtendedMapiProperty()
                                {
                                    PropertyName = new ExtendedMapiPropertyName()
                                    {
                                        Guid = cpn.Set,
                                        Name = cpn.Name,
                                        Type = cpn.Type.ToString()
                                    },
                                    Value = prop.Value
                                });
                            }
                        }
                    }

                    if (pn != null)
                    {
                        // Sets the case list doesn't name keep this default, which equals the
                        // Common value. The switch turns each standard property set enum into a
                        // fixed GUID string, so standard and custom properties share one key
                        // format.
                        string guid = "00062008000000000000000000000046";
                        switch (pn.Set)
                        {
                            case StandardPropertySet.Address:
                                guid = "0604020000000000C000000000000046";
                                break;
                            case StandardPropertySet.Appointment:
                                guid = "00062002000000000000000000000046";
                                break;
                            case StandardPropertySet.CalendarAssistant:
                                guid = "0E2AF70B8E7B4345937B2111338E85E6";
                                break;
                            case StandardPropertySet.Common:
                                guid = "00062008000000000000000000000046";
                                break;
                            case StandardPropertySet.InternetHeaders:
                                guid = "00020386000000000000000000000046";
                                break;
                            case StandardPropertySet.Log:
                                guid = "0006200A000000000000000000000046";
                                break;
                            case StandardPropertySet.Meeting:
                                guid = "6ED8DA90450B101B98DA00AA003F1305";
                                break;
                            case StandardPropertySet.Messaging:
                                guid = "41F28F13838344608EC263AD34D2EC03";
                                break;
                            case StandardPropertySet.Note:
                                guid = "0006200E000000000000000000000046";
                                break;
                        }

                        // Same matching rule as for custom properties, applied to the GUID
                        // resolved above.
                        if (config.ExtendedMapiProperties.Exists((gi) =>
                        {
                            if (gi.Guid.Equals(guid, StringComparison.OrdinalIgnoreCase) &&
                                gi.Name.Equals(pn.Name))
                            {
                                return gi.Type.Equals(pn.Type.ToString());
                            }

                            return false;
                        }))
                        {
                            if (!msg.ExtendedMapiProperties.Exists((emp) =>
                                emp.PropertyName.Guid.Equals(guid, StringComparison.OrdinalIgnoreCase) && emp.PropertyName.Name.Equals(pn.Name)))
                            {
                                //there is no exist this custom property;
                                Logger.Debug("Migrating {0} extended MAPI property.", pn.Name);

                                msg.ExtendedMapiProperties.Add(new ExtendedMapiProperty()
                                {
                                    PropertyName = new ExtendedMapiPropertyName()
                                    {
                                        Guid = guid,
                                        Name = pn.Name,
                                        Type = pn.Type.ToString()
                                    },
                                    Value = prop.Value
                                });
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Problem parsing manually extended properties: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Builds an import message whose MIME content is the stored RFC822 bytes.
    /// </summary>
    public static Independentsoft.Exchange.Message CreateExchangeMessage(
        Configuration config,
        UserConfiguration userConfiguration,
        IInternalMailMessage messageItem)
    {
        Independentsoft.Exchange.Message itemMsg =
            new (new Independentsoft.Exchange.MimeContent()
            {
                Bytes = messageItem.Rfc822Message
            });

        // Falls back to IPM.Note when no item class was kept on export.
        itemMsg.ItemClass = !string.IsNullOrEmpty(messageItem.ExchangeMessageClass) ? messageItem.ExchangeMessageClass : "IPM.Note";
        itemMsg.Importance = messageItem.IsFlagged ? Importance.High : Importance.Normal;

        // Categories are written only when the import platform is newer than Exchange 2007.
        if (IsCategoriesSupported(config))
        {
            // Labels are filtered to valid Exchange category names, and configured replacement
            // labels are appended.
            var categories = new List<string>(StringUtil.GetValidExchangeCategories(messageItem.Labels.ToArray()));
            categories.AddRange(MessageLabelHelper.GetReplacedMessageLabels(config, userConfiguration));

            itemMsg.Categories.AddAll(categories);
        }

        // Resend is always set; Read and Unsent are added from the message's read and draft state.
        var exchangeFlags = new List<MessageFlag>
        {
            MessageFlag.Resend
        };

        if (messageItem.IsRead)
        {
            exchangeFlags.Add(MessageFlag.Read);
        }
        if (messageItem.IsDraft)
        {
            exchangeFlags.Add(MessageFlag.Unsent);
        }

        itemMsg.MessageFlags.AddAll(exchangeFlags);

        // Flag status and completion time are copied only for tasks whose status is FollowUp.
        if (messageItem.IsTask)
        {
            if (messageItem.MailFlagStatus.Equals(MailFlagStatus.FollowUp))
            {
                itemMsg.FlagStatus = messageItem.MailFlagStatus.ConvertEnum<Independentsoft.Exchange.FlagStatus>();

                itemMsg.FlagCompleteTime = messageItem.FlagCompleteTime;
            }
        }

        // Reverses SetMessageProperties. The stored type string is parsed back into
        // MapiPropertyType, which needs it to match an enum name, and the value is written as a
        // string.
        if (messageItem.ExtendedMapiProperties != null && messageItem.ExtendedMapiProperties.Count > 0)
        {
            foreach (var prop in messageItem.ExtendedMapiProperties)
            {
                itemMsg.ExtendedProperties.Add(new ExtendedProperty(new CustomPropertyName()
                {
                    Name = prop.PropertyName.Name,
                    Set = prop.PropertyName.Guid,
                    Type = Enum<MapiPropertyType>.Parse(prop.PropertyName.Type)
                })
                { Value = prop.Value.ToString() });
            }
        }

        // A MetadataId property is added to every built message, holding the metadata id as
        // returned by StringUtil.GetTagOrMd5.
        itemMsg.ExtendedProperties.Add(new ExtendedProperty(new PropertyName("MetadataId"), StringUtil.GetTagOrMd5(messageItem.GetMetadataId())));

        return itemMsg;
    }

    private static bool IsCategoriesSupported(Configuration config)
    {
        return PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(config.MigrationPlatformImport);
    }

    /// <summary>
    /// The streaming variant of CreateExchangeMessage. The body comes from a data stream rather
    /// than a byte array, and the item class is fixed to IPM.Note instead of restoring
    /// ExchangeMessageClass.
    /// </summary>
    public static MailMessage CreateExchangeWsMailMessage(
        IAuthenticatedService authenticatedSvc,
        Configuration config,
        FolderId lndTargetId,
        UserConfiguration userConfiguration,
        IInternalMailMessage mailMessage)
    {
        // Folder id and change key come from the target folder; the server version comes from the
        // authenticated service.
        var message = new MailMessage(mailMessage.Id)
        {
            Importance = mailMessage.IsFlagged ? Importance.High : Importance.Normal,
            ItemClass = "IPM.Note",
            ServerVersion = authenticatedSvc.RequestServerVersion,
            FolderId = lndTargetId.Id,
            ChangeKey = lndTargetId.ChangeKey,
            MessageSize = mailMessage.MessageSize
        };

        // BackingFileOperation.Delete is passed with the stream request for the message's backing
        // file.
        message.DataStream = MailMessageUtils.GetDataStream(
            config, mailMessage, BackingFileOperation.Delete);

        // Decides, through SetMessageSmtpAddress, which mailbox the request acts as and whether
        // impersonation is used.
        SetMessageSmtpAddress(ref message, config, userConfiguration, authenticatedSvc.ImpersonationEmail);

        if (IsCategoriesSupported(config))
        {
            var categories = new List<string>(
                StringUtil.GetValidExchangeCategories(
                    mailMessage.Labels.ToArray()));

            categories.AddRange(
                MessageLabelHelper.GetReplacedMessageLabels(
                    config, userConfiguration));

            // Categories are assigned only when the list is non-empty, so the property is left as
            // it was otherwise.
            if (categories.Count > 0)
                message.Categories = categories;
        }

        // Flags combine bitwise. For example, a read draft yields Resend | Read | Unsent.
        var exchangeFlags = MailMessageFlag.Resend;

        if (mailMessage.IsRead)
        {
            exchangeFlags |= MailMessageFlag.Read;
        }

        if (mailMessage.IsDraft)
        {
            exchangeFlags |= MailMessageFlag.Unsent;
        }

        message.Flags = exchangeFlags;

        if (mailMessage.IsTask)
        {
            if (mailMessage.MailFlagStatus.Equals(MailFlagStatus.FollowUp))
            {
                // The status is converted, as in CreateExchangeMessage, so a follow-up stays
                // marked.
                message.FlagStatus = mailMessage.MailFlagStatus.ConvertEnum<MailMessageFlagStatus>();
                message.FlagCompleteTime = mailMessage.FlagCompleteTime;
            }
        }

        // Same conversion as in CreateExchangeMessage: the type string is parsed to the enum and
        // the value is stringified.
        if (mailMessage.ExtendedMapiProperties != null && mailMessage.ExtendedMapiProperties.Count > 0)
        {
            foreach (var prop in mailMessage.ExtendedMapiProperties)
            {
                message.ExtendedProperties.Add(new ExtendedProperty(new CustomPropertyName()
                {
                    Name = prop.PropertyName.Name,
                    Set = prop.PropertyName.Guid,
                    Type = Enum<MapiPropertyType>.Parse(prop.PropertyName.Type)
                })
                { Value = prop.Value.ToString() });
            }
        }

        message.ExtendedProperties.Add(
            new ExtendedProperty(
                new PropertyName("MetadataId"), StringUtil.GetTagOrMd5(mailMessage.GetMetadataId())));

        return message;
    }

    /// <summary>
    /// Covers three cases. A mail folder or room without modern authentication returns early with
    /// nothing set. With modern authentication, a mail folder or room uses the admin address and
    /// forces impersonation. Every other case uses the service's impersonation email, with
    /// impersonation only when the credential method says so.
    /// </summary>
    private static void SetMessageSmtpAddress(
        ref MailMessage message,
        Configuration config,
        UserConfiguration userConfiguration,
        string email)
    {
        var outlookConfig = new AuthenticatedServiceConfiguration(config, false);

        bool isOAuth = outlookConfig.UseModernAuthentication;
        bool isMailfolder = userConfiguration.ObjectType == UserType.MailFolder ||
                            userConfiguration.ObjectType == UserType.Room;

        if (!isOAuth && isMailfolder)
            return;

        string smtpAddress = isOAuth && isMailfolder ? outlookConfig.AdminEmail : email;

        Logger.Trace("Importing: {0}. Impersonating user: {1}", userConfiguration.Name, smtpAddress);

        message.UseImpersonation = config.ExchangeWsCredentialMethod == ExchangeCredentialMethod.Impersonation ||
                                   (isOAuth && isMailfolder);
        message.SmtpAddress = smtpAddress;
    }
}
