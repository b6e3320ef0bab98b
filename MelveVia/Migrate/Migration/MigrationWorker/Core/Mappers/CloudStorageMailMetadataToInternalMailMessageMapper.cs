/*
 * Converts cloud-storage mail metadata into the internal mail message field by field. There are no
 * lookups and no transformation, beyond supplying empty lists where the label and address lists
 * are missing.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class CloudStorageMailMetadataToInternalMailMessageMapper : IMappingService<CloudStorageMailMetadata, InternalMailMessage>
    {
        public CloudStorageMailMetadataToInternalMailMessageMapper()
        {
        }

        /// <summary>
        /// Scalar fields and flags are copied unchanged. Labels and the To, Cc and Bcc lists become
        /// new empty lists when null, so callers can enumerate them without null checks. A non-null
        /// list is assigned as the same instance rather than copied, so later changes to it show
        /// through. A null source throws NullReferenceException on the first member read.
        /// </summary>
        public InternalMailMessage Map(CloudStorageMailMetadata source)
        {
            return new InternalMailMessage
            {
                Id = source.Id,
                MessageId = source.MessageId,
                SourceId = source.SourceId,
                SourcePlatform = source.SourcePlatform,
                InternalSubject = source.InternalSubject,
                Md5Hash = source.Md5Hash,
                InternalDate = source.InternalDate,
                UserId = source.UserId,
                IsArchive = source.IsArchive,
                IsInbox = source.IsInbox,
                IsSent = source.IsSent,
                IsTrash = source.IsTrash,
                IsDraft = source.IsDraft,
                IsRead = source.IsRead,
                IsFlagged = source.IsFlagged,
                IsChat = source.IsChat,
                IsImportant = source.IsImportant,
                IsSpam = source.IsSpam,
                IsTask = source.IsTask,
                IsVault = source.IsVault,
                FolderName = source.FolderName,
                MessageSize = source.MessageSize,
                Labels = source.Labels != null ? source.Labels : new System.Collections.Generic.List<string>(),
                InternalFromAddress = source.InternalFromAddress,
                InternalToAddresses = source.InternalToAddresses != null ? source.InternalToAddresses : new System.Collections.Generic.List<string>(),
                InternalCcAddresses = source.InternalCcAddresses != null ? source.InternalCcAddresses : new System.Collections.Generic.List<string>(),
                InternalBccAddresses = source.InternalBccAddresses != null ? source.InternalBccAddresses : new System.Collections.Generic.List<string>(),
                InternalHasAttachment = source.InternalHasAttachment
            };
        }
    }
}
