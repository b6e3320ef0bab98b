/*
 * Derives the id of a Google Form's responses companion by appending the suffix to the form id.
 * TryGetCompanionId does this only for the exact form MIME type (ordinal, case-sensitive) and
 * otherwise returns false with a null id.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Google;

public static class GoogleFormResponsesHelper
{
    public const string ResponsesSuffix = "_responses";

    public static string GetCompanionId(string id)
    {
        ThrowIf.Argument.IsEmpty(id, nameof (id));
        // For id "abc" this yields "abc_responses".
        return id + "_responses";
    }

    public static bool TryGetCompanionId(string mimeType, string id, out string companionId)
    {
        ThrowIf.Argument.IsEmpty(id, nameof (id));
        if (string.Equals(mimeType, "application/vnd.google-apps.form", StringComparison.Ordinal))
        {
            companionId = GoogleFormResponsesHelper.GetCompanionId(id);
            return true;
        }
        companionId = null;
        return false;
    }
}
