namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    /// <summary>
    /// Separators and HTTP names of the Oracle Communications requests and records.
    /// </summary>
    public static class Constants
    {
        public const string Colon = ":";
        public const string EqualSign = "=";
        public const string Questionmark = "?";
        public const string Ampersand = "&";
        public const string HyphenSign = "-";
        public const string Seperator = "; ";
        public static readonly string NewLine = System.Environment.NewLine;
        public const string OracleHttpAuthHeader = "Authorization";
        public const string OraclePubIpKeyAuthorization = "Basic ";
    }
}
