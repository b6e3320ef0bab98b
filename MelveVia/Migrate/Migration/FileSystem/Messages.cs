using System.Globalization;

namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// Hidden-string stand-in for the file system part's string decoder, whose class and resource
    /// are not in the repository. It decodes nothing: aci returns the letter s followed by the id's
    /// decimal digits (aci(-1610695702) is "s-1610695702").
    /// </summary>
    internal static class Messages
    {
        public static string aci(int id)
        {
            return "s" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
