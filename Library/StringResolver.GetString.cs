using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the GetString(id) form of the string decoder, which the Exchange
/// connector (024) calls and no file holds. It decodes nothing: GetString returns the letter s
/// followed by the id's decimal digits (GetString(1588489358) is "s1588489358").
/// </summary>
internal static partial class StringResolver
{
    internal static string GetString(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
