/*
 * Projects an InternalMailMessage onto a CloudStorageMailMetadata. It copies the identifiers,
 * source platform, subject, hash, date, owner, folder, size, labels, address fields and boolean
 * status flags one-to-one, with no conversion.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class InternalMailMessageToCloudStorageMailMetadataMapper : IMappingService<InternalMailMessage, CloudStorageMailMetadata>
    {
        public CloudStorageMailMetadata Map(InternalMailMessage source)
        {
            // Only the properties named in this initializer are set, and any other property of
            // CloudStorageMailMetadata keeps its default. Labels and the address values are
            // assigned as they are, so a null or empty value in the source stays null or empty in
            // the result. Attachments show up only as the InternalHasAttachment flag. A null
            // source throws NullReferenceException on the first property read.
            return new CloudStorageMailMetadata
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
                Labels = source.Labels,
                InternalFromAddress = source.InternalFromAddress,
                InternalToAddresses = source.InternalToAddresses,
                InternalCcAddresses = source.InternalCcAddresses,
                InternalBccAddresses = source.InternalBccAddresses,
                InternalHasAttachment = source.InternalHasAttachment
            };
        }
    }
}
