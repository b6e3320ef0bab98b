// ReSharper disable once CheckNamespace

using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service;

/// <summary>
/// Helpers for building Graph user query filters.
/// </summary>
public class GraphServiceUtil
{
    // ReSharper disable once InconsistentNaming
    public const string REGEX_SMTP_PATTERN = "smtp:";

    /// <summary>
    ///     Get User Group Query String
    /// </summary>
    /// <returns></returns>
    public static List<string> GetUserGroupQueryStrings()
    {
        // Three property-name entries precede the startswith filters.
        var searchStrings = new List<string>
            { "onpremisesimmutableid", "deletedDateTime", "onPremisesSecurityIdentifier" };

        // Digits 0-9 as leading UPN characters.
        for (var i = 0; i < 10; i++) searchStrings.Add($"startswith(userPrincipalName,'{i}')");

        // Codes 97..122 are 'a'..'z', giving 26 lowercase prefixes, so a list of 3+10+26 = 39
        // entries.
        for (var i = 97; i < 97 + 26; i++) searchStrings.Add($"startswith(userPrincipalName,'{(char)i}')");

        return searchStrings;
    }
}
