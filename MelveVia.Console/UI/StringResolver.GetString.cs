using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the decoder member that the console (042) calls and no file of its
/// assembly holds. It decodes nothing: GetString returns the letter s followed by the id's
/// decimal digits (GetString(232541513) is "s232541513").
/// </summary>
internal static class StringResolver
{
    internal static string GetString(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
