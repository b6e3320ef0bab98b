/*
 * Turns the attachments of a source Exchange item into core ItemAttachment records and adds them
 * to a destination item. AppendAttachments checks the configuration switch, takes the full list
 * from EnumerateAttachments, checks the total size, and only then adds the records.
 * EnumerateAttachments fetches the attachment bodies from the service and maps file attachments
 * directly. On Exchange WS imports, embedded item attachments go through CreateAttachment, which
 * converts the inner item to an internal note, appointment, email, task or contact, saves it
 * flagged as an attachment, and returns a reference that points to it by id.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using ItemAttachment = MelveVia.Migrate.Migration.Core.ItemAttachment;

internal class AttachmentCollector : ImportMessageBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Passes the id and count straight to the base; the attachment helpers are static and use no
    /// instance state.
    /// </summary>
    public AttachmentCollector(string newid, int count) : base(newid, count)
    {
    }

    /// <summary>
    /// Copies source attachments onto dest. A size overrun or any other failure is logged and
    /// rethrown, so the item fails instead of being migrated without its attachments; dest is left
    /// with whatever was added before the error (nothing, since adding happens last).
    /// </summary>
    protected static void AppendAttachments(Configuration _configuration, Item sourceItem, ExchangeService targetService,
        ExchangeCategoryManager categoryManager, string importName, IHasAttachments dest)
    {
        try
        {
            // The switch is told whether the source is an Appointment, so appointments and other
            // items can be configured separately; a false result returns without touching dest or
            // throwing.
            if (!_configuration.MigrateAppointmentAttachments(sourceItem is Appointment))
            {
                Logger.Debug("ExchangeCommon.ProcessAttachments - Attachment processing disabled by MigrationPlatformOption");
                return;
            }

            Logger.Trace("ExchangeCommon.ProcessAttachments - Processing attachments");

            // Fetch attachments for each message
            var attachments = EnumerateAttachments(_configuration, sourceItem, targetService, categoryManager, importName).ToList();

            if (attachments is not null)
            {
                // Each attachment counts its content length (0 when Content is null) plus 600,
                // summed as long; for example, contents of 1,000 bytes and none give 1,600 + 600 =
                // 2,200.
                var attachmentSize = attachments.Select(x => (x.Content?.Length ?? 0) + 600L).Sum();
                // The comparison is strict, so a total of exactly 500,000,000 passes.
                if (attachmentSize > 500000000)
                {
                    var ex = new AttachmentSizeExceededException($"{attachments.Count()} attachments exceed the maximum size of [{attachmentSize}] of [500000000]");
                    throw ex;
                }
                Logger.Debug("ExchangeCommon.ProcessAttachments - Assigning attachments to destination item");
                // Because adding comes after the size check, an oversized set adds nothing to
                // dest.
                foreach (var attachment in attachments)
                {
                    dest.Attachments.Add(attachment);
                }
            }
        }
        catch (AttachmentSizeExceededException ex)
        {
            Logger.Warn(ex, "ExchangeCommon.ProcessAttachments - " + ex.Message);
            // The size case has its own catch only for its message; both catches rethrow with the
            // original stack.
            throw;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "ExchangeCommon.ProcessAttachments - Exception processing attachments: [{0}]", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Iterator method: nothing runs until it is enumerated. Attachments that are neither file nor
    /// item attachments are skipped without a log, as are item attachments on other import types.
    /// </summary>
    protected static IEnumerable<ItemAttachment> EnumerateAttachments(Configuration _configuration,
        Item item, ExchangeService service, ExchangeCategoryManager categoryManager, string importName)
    {
        // Both the HasAttachments flag and a non-empty collection are required; otherwise the
        // sequence is empty.
        if (item.HasAttachments && item.Attachments.Any().Equals(true))
        {
            // The item's own collection only supplies references; GetAttachments returns the
            // loaded attachments whose content is read below.
            var attachments = service.GetAttachments(item.Attachments);

            foreach (var attachment in attachments)
            {
                var attach = attachment as FileAttachment;
                if (attach is not null)
                {
                    Logger.Debug("ExchangeCommon.GetMessageAttachments - processing FileAttachment [{0}]", attachment.Name);
                    // File attachments carry only content, name and inline flag; Id and
                    // MessageType stay unset.
                    yield return new ItemAttachment
                    {
                        Content = attach.Content,
                        FileName = attachment.Name,
                        IsInline = attach.IsInline,
                    };
                }
                else if (attachment is Independentsoft.Exchange.ItemAttachment
                    && _configuration.IsExchangeWsImport())
                {
                    Logger.Debug("ExchangeCommon.GetMessageAttachments - processing ItemAttachment [{0}]", attachment.Name);
                    var itemAttach = (Independentsoft.Exchange.ItemAttachment)attachment;

                    var attachmentItem = itemAttach.Item;

                    // A null result means the conversion failed or the inner item type was not
                    // recognized, and that attachment is dropped.
                    var itemAttachment = CreateAttachment(_configuration, service, categoryManager, importName,
                        attachment.Id, attachment.Name, attachmentItem);
                    if (itemAttachment is not null)
                    {
                        yield return itemAttachment;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries note item class, Appointment, Message, Task and Contact in that order; the first match
    /// wins. Unmatched types return null, and any exception is logged at Warn and also yields null,
    /// so one bad embedded item never fails the parent.
    /// </summary>
    private static ItemAttachment? CreateAttachment(Configuration _configuration, ExchangeService service, ExchangeCategoryManager categoryManager,
        string importName, string attachmentId, string attachmentName, Item attachmentItem)
    {
        try
        {
            // For example, attachment id "A1" and import name "imp" give "A1-imp"; the same id is
            // set on the saved record and on the returned reference, which is what links them.
            var newId = string.Format("{0}-{1}", attachmentId, importName);
            // Notes are recognized by item class rather than runtime type, and this test runs
            // before the type checks.
            if (attachmentItem.ItemClass == ItemClass.Note)
            {
                // Note
                var note = NoteConverter.ConvertItemToInternalNote(_configuration, attachmentItem, importName, categoryManager);
                note.Id = newId;
                // IsAttachment is set before Save so that the stored record is marked as an
                // attachment.
                note.IsAttachment = true;

                note.Save();

                return new ItemAttachment
                {
                    FileName = attachmentName,
                    Id = newId,
                    MessageType = MessageType.Notes,
                };
            }
            else if (attachmentItem is Appointment appointment)
            {
                // Appointment
                var appt = ExchangeAppointmentConverter.ToInternalAppointment(_configuration, appointment, service, categoryManager,
                    importName);
                appt.Id = newId;
                appt.IsAttachment = true;

                appt.Save();

                return new ItemAttachment
                {
                    FileName = attachmentName,
                    Id = newId,
                    MessageType = MessageType.Calendar,
                };
            }
            else if (attachmentItem is Message message)
            {
                // Create an internal message
                var email = new MessageExporter(_configuration, new MelveVia.Migrate.Migration.Core.UserConfiguration { ImportName = importName }, newId, new ExchangeFolder { FolderType = BasicFolderType.Email, Name = "attachment" }, DateTime.Now, categoryManager);
                email.ConvertEmail(message, null);
                email.EmailMessage.IsAttachment = true;

                // The converted message is saved only after it has been flagged as an attachment,
                // matching the other branches.
                email.EmailMessage.Save();

                return new ItemAttachment
                {
                    FileName = attachmentName,
                    Id = newId,
                    MessageType = MessageType.Email,
                };
            }
            else if (attachmentItem is Independentsoft.Exchange.Task task)
            {
                // Task
                var tsk = TaskConverter.ConvertTaskToInternalTask(_configuration, task, service, categoryManager, importName, string.Empty);
                tsk.Id = newId;
                tsk.IsAttachment = true;

                tsk.Save();

                return new ItemAttachment
                {
                    FileName = attachmentName,
                    Id = newId,
                    MessageType = MessageType.Task,
                };
            }
            else if (attachmentItem is Independentsoft.Exchange.Contact contact)
            {
                // Unlike the other converters, this one receives no category manager.
                var ct = ContactImportMessage.ConvertToInternalContact(_configuration, service, contact, importName, false);
                ct.Id = newId;
                ct.IsAttachment = true;

                ct.Save();

                return new ItemAttachment
                {
                    FileName = attachmentName,
                    Id = newId,
                    MessageType = MessageType.Address,
                };
            }
        }
        catch (Exception ex)
        {
            Logger.Warn("ExchangeCommon.CreateAttachment - Exception processing ItemAttachment attachment {0}: [{1}]", attachmentName, ex.Message);
        }
        return null;
    }
}
