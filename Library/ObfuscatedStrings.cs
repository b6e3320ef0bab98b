using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the decoder that the Notes part (035) calls, whose class and resource
/// are not in the repository. It decodes nothing: Lookup returns the letter s followed by the id's
/// decimal digits (Lookup(522562719) is "s522562719").
/// </summary>
internal static class ObfuscatedStrings
{
    public static string Lookup(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
