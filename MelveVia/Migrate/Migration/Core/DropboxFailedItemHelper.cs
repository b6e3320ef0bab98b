/*
 * Stores a Dropbox id in a failed item's key/value pairs under the "DropboxId" key and reads it
 * back out.
 */
namespace MelveVia.Migrate.Migration.Core;

public static class DropboxFailedItemHelper
{
    public const string DROPBOX_ID = "DropboxId";

    /// <summary>
    /// Returns false with a null id when the dictionary is null, empty, or lacks the key; the
    /// lookup uses the dictionary's own comparer.
    /// </summary>
    public static bool GetDocumentId(Dictionary<string, string> keyValuePairs, out string dropboxId)
    {
        dropboxId = null;
        
        if (keyValuePairs == null || !keyValuePairs.Any())
        {
            return false;
        }
        
        if (!keyValuePairs.ContainsKey(DROPBOX_ID))
        {
            return false;
        }

        dropboxId = keyValuePairs[DROPBOX_ID];
        return true;
    }
    
    public static Dictionary<string, string> CreateDocumentId(string dropboxId)
    {
        return new Dictionary<string, string>
        {
            { DROPBOX_ID, dropboxId }
        };
    }
}
