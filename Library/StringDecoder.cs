/// <summary>
/// Hidden-string stand-in for the SharePoint parts' string decoder (014, 021), whose class and
/// resource are not in the repository. It decodes nothing: an id gives back the letter s followed
/// by the id's decimal digits (GetString(556609602) is "s556609602"), which is still a valid name
/// where the code needs one (a logger name, an XML element, a field name).
/// </summary>
internal static class StringDecoder
{
    internal static string GetString(int id)
    {
        return "s" + System.Math.Abs((long)id);
    }

    internal static string DecodeString(int id)
    {
        return GetString(id);
    }
}
