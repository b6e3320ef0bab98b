using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the decoder member that the service controller (017) calls and
/// no file of its assembly holds. It decodes nothing: GetString returns the letter s followed by
/// the id's decimal digits (GetString(1124919748) is "s1124919748").
/// </summary>
internal static class StringResolver
{
    internal static string GetString(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
