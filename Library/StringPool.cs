using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the decoder that the Dropbox environment scanner (030) calls, whose
/// class and resource are not in the repository. It decodes nothing: Lookup returns the letter s
/// followed by the id's decimal digits (Lookup(-991632706) is "s-991632706").
/// </summary>
internal static class StringPool
{
    public static string Lookup(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
