using System.Globalization;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Hidden-string stand-in for the Graph services' string table (retry-log labels, error texts
    /// and the error patterns GraphErrorClassifier matches); the table is not in the repository. It
    /// decodes nothing: GetString returns the letter s followed by the id's decimal digits
    /// (GetString(1600188200) is "s1600188200").
    /// </summary>
    public static class StringResourceTable
    {
        public static string GetString(int id)
        {
            return "s" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
