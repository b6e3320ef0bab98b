namespace MelveVia.Migrate.Migration.Zimbra
{
    /// <summary>
    /// Search queries of the item fetches.
    /// </summary>
    public static class FetchTypeConversions
    {
        /// <summary>
        /// The mail of a folder ({0}, its id) dated after {1} and before {2} (Zimbra dates), the
        /// query that the mail export runs too.
        /// </summary>
        public static string GetEmailFetchQuery()
        {
            return "inid:\"{0}\" and after:\"{1}\" and before:\"{2}\"";
        }
    }
}
