namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Typed parsing of enum names: Enum&lt;T&gt;.Parse("Value") gives T.Value, and an unknown
    /// name throws ArgumentException.
    /// </summary>
    public static class Enum<T> where T : struct, System.Enum
    {
        public static T Parse(string value)
        {
            return System.Enum.Parse<T>(value);
        }

        public static T Parse(string value, bool ignoreCase)
        {
            return System.Enum.Parse<T>(value, ignoreCase);
        }
    }
}
