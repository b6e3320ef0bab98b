using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the decoder that the mail archive (002) and backup restore (028) parts
/// call, whose class and resource are not in the repository. It decodes nothing: GetString returns
/// the letter s followed by the id's decimal digits (GetString(-1994541065) is "s-1994541065").
/// </summary>
internal static class StringResources
{
    public static string GetString(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
