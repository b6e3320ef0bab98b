/*
 * Stores and reads a failed document id under the key "failed_document_id". The getter returns
 * null when the dictionary is null, empty or lacks that key. Otherwise it returns the stored
 * value, which may itself be null.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core;

public static class BoxFailedItemHelper
{
    public static string GetFailedDocumentItem(Dictionary<string, string> keyValuePairs)
    {
        if (keyValuePairs == null || !keyValuePairs.Any())
            return null;

        if (!keyValuePairs.ContainsKey("failed_document_id"))
            return null;

        return keyValuePairs["failed_document_id"];
    }

    public static Dictionary<string, string> CreateFailedDocumentDictionary(string documentId)
    {
        return new Dictionary<string, string> { { "failed_document_id", documentId } };
    }
}
