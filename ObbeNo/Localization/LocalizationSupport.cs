namespace ObbeNo.Localization
{
    /// <summary>
    /// Hidden-string stand-in for the strings the Amazon storage exporters (027) read by number
    /// from a table that is not in the repository. It decodes nothing: each member returns its own
    /// name (S68 is "S68").
    /// </summary>
    public static class LocalizationSupport
    {
        public static string S0 => nameof(S0);
        public static string S5 => nameof(S5);
        public static string S11 => nameof(S11);
        public static string S68 => nameof(S68);
        public static string S103 => nameof(S103);
        public static string S110 => nameof(S110);
        public static string S122 => nameof(S122);
        public static string S123 => nameof(S123);
    }
}
