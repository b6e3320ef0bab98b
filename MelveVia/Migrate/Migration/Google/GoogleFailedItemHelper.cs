using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Keys of a failed Google item's source-id dictionary, so that a retry of failed items finds the
/// Gmail message (with the mode it was read in) or the Drive file again.
/// </summary>
public static class GoogleFailedItemHelper
{
    public const string GMAIL_ID = "GMAIL_ID";
    public const string GMAIL_MODE = "GMAIL_MODE";
    public const string DOCUMENT_ID = "GOOGLE_DOCUMENT_ID";

    public static Dictionary<string, string> CreateMailChatId(string messageId, MailProcessingMode mode) => new()
    {
        { GMAIL_ID, messageId },
        { GMAIL_MODE, mode.ToString() }
    };

    public static Dictionary<string, string> CreateDocumentDictionary(string documentId) => new()
    {
        { DOCUMENT_ID, documentId }
    };

    /// <summary>
    /// False when the dictionary holds no message id; the mode stays null when none was stored.
    /// </summary>
    public static bool GetMail(Dictionary<string, string> keyValuePairs, ref string messageId, ref MailProcessingMode? mode)
    {
        if (keyValuePairs == null || !keyValuePairs.TryGetValue(GMAIL_ID, out messageId))
        {
            return false;
        }

        mode = keyValuePairs.TryGetValue(GMAIL_MODE, out var stored) && Enum.TryParse(stored, out MailProcessingMode parsed)
            ? parsed
            : null;
        return true;
    }

    public static bool GetDocument(Dictionary<string, string> keyValuePairs, ref string documentId)
    {
        return keyValuePairs != null && keyValuePairs.TryGetValue(DOCUMENT_ID, out documentId);
    }
}
