using NLog;
using System;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// The columns of the Teams state lists (source id, destination id, item type, additional data)
    /// and the note-field schema they are created with; the stream-flow trace of document downloads.
    /// </summary>
    public static partial class SharePointHelper
    {
        public const string TeamsCustomList_UniqueCol_SourceItemId = "SourceItemId";
        public const string TeamsCustomList_UniqueCol_DestinationItemId = "DestinationItemId";
        public const string TeamsCustomList_UniqueCol_ItemType = "ItemType";
        public const string TeamsCustomList_UniqueCol_AdditionalData = "AdditionalData";

        /// <summary>
        /// SharePoint's own item id column, read back beside the custom columns.
        /// </summary>
        public const string TeamsCustomList_UniqueCol_Ex_ListId = "ID";

        /// <summary>
        /// A multi-line text column whose internal, static and display names are the given name.
        /// </summary>
        public static string NoteFieldSchema(string columnName)
        {
            return string.Format(SharePointConstants.FIELD_TEMPLATE, "{" + Guid.NewGuid() + "}", columnName, columnName, FIELD_TYPE_NOTE, "TRUE", string.Empty, "FALSE");
        }

        /// <summary>
        /// Traces one step of a document's download on the caller's logger, with the error that ended it.
        /// </summary>
        public static void LogStreamFlow(Logger log, string documentId, string step, Exception exception)
        {
            (log ?? _logger).Trace(exception, "{0}: document {1}", step, documentId);
        }
    }
}
