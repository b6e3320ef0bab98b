/*
 * Converts the identifiers of failed mail and document items to and from string dictionaries, so
 * they can be stored and later read back. Each create method writes the same keys and date format
 * that the matching get method expects, so a dictionary produced by one is accepted by the other.
 * The readers return false or null when the dictionary is null, empty or missing a key, or when
 * the document id does not parse.
 */
namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Migration.Core.FailedItems.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class O365FailedItemHelper
    {
        public struct O365IDs
        {
            public const string DOCUMENT_ITEM_ID = "DocumentID";

            public const string DOCUMENT_LIBRARY_ID = "LibraryID";

            public const string DOCUMENT_LIBRARY_CREATED = "LibraryCreated";

            public const string FOLDER_ID = "FolderID";

            public const string MESSAGE_ID = "MessageID";
        }

        public static bool GetFailedMailItem(
            Dictionary<string, string> keyValuePairs,
            out string messageId,
            out string folderId
        )
        {
            // Outputs are cleared first, so callers get nulls on every false return.
            messageId = null;
            folderId = null;
            bool hasEntries;
            if (keyValuePairs != null)
            {
                hasEntries = keyValuePairs.Any();
            }
            else
            {
                hasEntries = false;
            }
            if (!hasEntries)
            {
                return false;
            }
            // Both keys must be present before either value is read.
            if (!keyValuePairs.ContainsKey(el.azs(266325208)))
            {
                return false;
            }
            if (!keyValuePairs.ContainsKey(el.azs(266325192)))
            {
                return false;
            }
            messageId = keyValuePairs[el.azs(266325208)];
            folderId = keyValuePairs[el.azs(266325192)];
            return true;
        }

        public static Dictionary<string, string> CreateFailedMailItemDictionary(
            string mailId,
            string folderId
        )
        {
            return new Dictionary<string, string>
            {
                { el.azs(266325208), mailId },
                { el.azs(266325192), folderId }
            };
        }

        public static O365FailedDocumentItem GetFailedDocumentItem(
            bool isSharePointOnPremise,
            Dictionary<string, string> keyValuePairs
        )
        {
            bool hasEntries;
            if (keyValuePairs != null)
            {
                hasEntries = keyValuePairs.Any();
            }
            else
            {
                hasEntries = false;
            }
            if (!hasEntries)
            {
                return null;
            }
            // All three keys must be present before any parsing is done.
            if (!keyValuePairs.ContainsKey(el.azs(266284215)))
            {
                return null;
            }
            if (!keyValuePairs.ContainsKey(el.azs(266325179)))
            {
                return null;
            }
            if (!keyValuePairs.ContainsKey(el.azs(266325163)))
            {
                return null;
            }
            // Online items carry a Guid, and a value that is not a Guid rejects the item.
            Guid uniqueId = Guid.Empty;
            if (!isSharePointOnPremise && !Guid.TryParse(
                keyValuePairs[el.azs(266284215)],
                out uniqueId
            ))
            {
                return null;
            }
            int listItemId = 0;
            // On-premises items carry an integer list item id instead, so "42" becomes
            // DocumentListItemId 42.
            if (
                isSharePointOnPremise
                && !int.TryParse(keyValuePairs[el.azs(266284215)], out listItemId)
            )
            {
                return null;
            }
            O365FailedDocumentItem failedDocumentItem = new O365FailedDocumentItem();
            // Only the id field that matches the environment is set, and the other stays at its
            // default.
            if (isSharePointOnPremise)
            {
                failedDocumentItem.DocumentListItemId = listItemId;
            }
            else
            {
                failedDocumentItem.DocumentUniqueId = uniqueId;
            }
            failedDocumentItem.LibraryId = keyValuePairs[el.azs(266325179)];
            // An empty created value leaves LibraryCreated unset. A non-empty value must match the
            // exact format written by CreateFailedDocumentItem, or ParseExact throws.
            if (!string.IsNullOrEmpty(keyValuePairs[el.azs(266325163)]))
            {
                failedDocumentItem.LibraryCreated = DateTime.ParseExact(
                    keyValuePairs[el.azs(266325163)],
                    el.azs(266277593),
                    CultureInfo.InvariantCulture
                );
            }
            return failedDocumentItem;
        }

        public static Dictionary<string, string> CreateFailedDocumentItem(
            bool isSharePointOnPremise,
            InternalSharePointItem internalSharePointItem
        )
        {
            // The id entry holds UniqueId online and the integer ItemId as text on premises, which
            // mirrors what GetFailedDocumentItem parses.
            return new Dictionary<string, string>
            {
                { el.azs(266325179), internalSharePointItem.LibraryIdTitle.Id },
                {
                    el.azs(266325163),
                    internalSharePointItem.LibraryIdTitle.Created.ToString(el.azs(266277593))
                },
                {
                    el.azs(266284215),
                    (!isSharePointOnPremise) ? internalSharePointItem.UniqueId
                         : internalSharePointItem.ItemId.ToString()
                }
            };
        }
    }
}
