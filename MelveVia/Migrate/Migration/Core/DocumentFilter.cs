/*
 * Builds the model that document and folder filters test. Files get an extension and a MIME type
 * derived from the item name, while folders get empty ones, and missing dates fall back to the
 * epoch. A caller-given MIME type replaces the derived one in only two cases.
 */
using System;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
	public partial class DocumentFilter
	{
		private static readonly Logger _logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Core.Processors");

		public DocumentFilter()
		{ }

		/// <summary>
		/// Creates a DocumentFilterModel for document/group filtering
		/// </summary>
		public static DocumentFilterModel GetDocumentToFilter(string messageId, string userImportName, bool isFolder, string itemName, DateTime? createdDate, DateTime? lastModifiedDate, string definedMimeType = null)
		{
			_logger.Trace("Message ID {messageId}, document {itemName}.", messageId, itemName);
			// Folders get an empty extension and MIME type, so the Outlook override below never
			// applies to them.
			var extension = !isFolder ? itemName.GetExtensionSafe() : string.Empty;
			var mimeType = !isFolder ? extension.GetMimeTypeFromExtension() : string.Empty;
			if (mimeType.Equals("application/vnd.ms-outlook") && !string.IsNullOrEmpty(definedMimeType))
			{
				mimeType = definedMimeType;
			}

			// This defined type wins regardless of the extension, even for folders.
			if ("application/vnd.ms-sy.transenc".Equals(definedMimeType))
			{
				mimeType = definedMimeType;
			}

			// Null created or modified dates become DateTimeUtility.EpochTime.
			return new DocumentFilterModel
			{
				MessageId = messageId,
				UserId = userImportName,
				IsFolder = isFolder,
				Title = itemName,
				Created = createdDate ?? DateTimeUtility.EpochTime,
				LastModified = lastModifiedDate ?? DateTimeUtility.EpochTime,
				Extension = extension,
				MimeType = mimeType
			};
		}
	}

	public class DocumentFilterModel
	{
		public string MessageId { get; set; }

		public string UserId { get; set; }

		public bool IsFolder { get; set; }

		public string Title { get; set; }

		public string Extension { get; set; }

		public string MimeType { get; set; }

		public DateTime LastModified { get; set; }

		public DateTime Created { get; set; }
	}
}
