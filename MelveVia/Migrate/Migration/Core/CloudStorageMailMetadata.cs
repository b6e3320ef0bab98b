/*
 * Holds the metadata for one mail message as flat properties: identifiers, source, subject, hash,
 * date, size, folder, labels, addresses and status flags. It is marked as a mapped type between
 * InternalMailMessage and ICloudStorageMailMetadata. Most strings start empty rather than null,
 * but the address lists, labels, user id and blob reference start null.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    [MappedType(typeof(InternalMailMessage), typeof(ICloudStorageMailMetadata))]
    public class CloudStorageMailMetadata : ICloudStorageMailMetadata
    {
        /// <summary>
        /// Starts at 3 on every new instance and carries the NotPersistable marker, unlike every
        /// other property here.
        /// </summary>
        [NotPersistable]
        public int MetadataVersion { get; set; } = 3;

        /// <summary>
        /// Id is the marked primary key and starts as an empty string, not null, so an unset key is
        /// empty rather than missing.
        /// </summary>
        [PrimaryKey(true)]
        public String Id { get; set; } = String.Empty;
        public String MessageId { get; set; } = String.Empty;
        public String SourceId { get; set; } = String.Empty;
        public MigrationPlatformExport? SourcePlatform { get; set; }
        public String InternalSubject { get; set; } = String.Empty;
        public String Md5Hash { get; set; } = String.Empty;
        public DateTime InternalDate { get; set; }
        /// <summary>
        /// UserId and Labels have no initializer, so unlike the other strings and lists they start
        /// null.
        /// </summary>
        public String UserId { get; set; }
        /// <summary>
        /// Each status flag is an independent boolean starting false; nothing in this type stops
        /// several being true at once.
        /// </summary>
        public bool IsArchive { get; set; } = false;
        public bool IsInbox { get; set; } = false;
        public bool IsSent { get; set; } = false;
        public bool IsTrash { get; set; } = false;
        public bool IsDraft { get; set; } = false;
        public bool IsRead { get; set; } = false;
        public bool IsFlagged { get; set; } = false;
        public bool IsChat { get; set; } = false;
        public bool IsImportant { get; set; } = false;
        public bool IsSpam { get; set; } = false;
        public bool IsTask { get; set; } = false;
        public bool IsVault { get; set; } = false;
        public String FolderName { get; set; } = String.Empty;
        public int MessageSize { get; set; } = 0;
        public List<string> Labels { get; set; }
        
        public String InternalFromAddress { get; set; } = String.Empty;
        /// <summary>
        /// The recipient lists default to null, not to empty lists, so readers must check for null
        /// before enumerating.
        /// </summary>
        public List<String> InternalToAddresses { get; set; } = null;
        public List<String> InternalCcAddresses { get; set; } = null;
        public List<String> InternalBccAddresses { get; set; } = null;
        public bool InternalHasAttachment { get; set; } = false;
        
        public String BlobReference { get; set; } = null;
    }
}
