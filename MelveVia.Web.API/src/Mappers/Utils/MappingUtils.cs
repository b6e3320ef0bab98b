/*
 * Helpers shared by the mappers. Two fixed lists name the special mail folders for IMAP and for
 * Google Vault. A pair of converters moves folder ids between a plain positional list and
 * name/value pairs. A percent parser turns text such as "12.5%" into a number.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.Mappers.Utils;

public static class MappingUtils
{
    /// <summary>
    /// Built from the enum names, giving the order Drafts, Junk, Sent, Trash. That position is the
    /// index used to pair folder ids in SpecialFolderNamesToNameValuePairValue.
    /// </summary>
    public static readonly List<string> ImapSpecialFolders = new List<string>()
    {
        ImapSpecialFolderType.Drafts.ToString(),
        ImapSpecialFolderType.Junk.ToString(),
        ImapSpecialFolderType.Sent.ToString(),
        ImapSpecialFolderType.Trash.ToString()
    };

    /// <summary>
    /// Literal folder markers in the order Drafts, Sent, Spam, Trash. This order differs from the
    /// IMAP list, so ids must be supplied in this list's order.
    /// </summary>
    public static readonly List<string> GoogleVaultSpecialFolders = new List<string>()
    {
        "_Drafts_", "_Sent_", "_Spam_", "_Trash_"
    };

    /// <summary>
    /// Produces exactly one pair per special folder, in list order. The pair is named after the
    /// folder, and its value is values[i] when present, otherwise the folder name itself. Example:
    /// IMAP folders with values ["MyDrafts", "Bulk"] give Drafts/MyDrafts, Junk/Bulk, Sent/Sent,
    /// Trash/Trash. Extra values beyond the folder count are ignored.
    /// </summary>
    public static List<NameValueStringPair> SpecialFolderNamesToNameValuePairValue(List<string> values, List<string> specialFolders)
    {
        ThrowIf.Argument.IsNull(values, nameof(values));
        ThrowIf.Argument.IsNull(specialFolders, nameof(specialFolders));

        List<NameValueStringPair> nameValueStringPairs = new List<NameValueStringPair>();

        for (int i = 0; i < specialFolders.Count; i++)
        {
            var folderName = specialFolders[i];
            var id = specialFolders[i];

            if (values != null && values.Count > i)
            {
                id = values[i];
            }

            nameValueStringPairs.Add(new NameValueStringPair { Name = folderName, Value = id });
        }

        return nameValueStringPairs;
    }

    /// <summary>
    /// Returns only the values, in pair order, and drops the names. The result is positional, so it
    /// matches a special folder list only if the pairs keep that list's order.
    /// </summary>
    public static List<string> NameValuePairValueToSpecialFolderNames(List<NameValueStringPair> nameValuePairs)
    {
        ThrowIf.Argument.IsNull(nameValuePairs, nameof(nameValuePairs));

        return nameValuePairs.Select(x => x.Value).ToList();
    }

    /// <summary>
    /// Removes every percent sign and parses the rest with double.Parse under the current culture.
    /// Null input throws NullReferenceException, and text that is not a number throws
    /// FormatException.
    /// </summary>
    public static double PercentStringToDouble(string percentText)
    {
        string textNumber = percentText.Replace("%", string.Empty);
        return double.Parse(textNumber);
    }
}
