using System.Globalization;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Hidden-string stand-in for the string table that the Internal* records read their index,
    /// column and cache-id names from; the table is not in the repository. It decodes nothing:
    /// GetString returns the letter s followed by the id's decimal digits (GetString(87) is "s87").
    /// </summary>
    public static class GccLocalization
    {
        public static string GetString(int id)
        {
            return "s" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
