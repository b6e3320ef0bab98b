using System.Globalization;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Hidden-string stand-in for the engine's string decoder, whose class and resource are not in
    /// the repository. It decodes nothing: azs returns the letter s followed by the id's decimal
    /// digits (azs(266209702) is "s266209702"), which is still a valid name where the code needs
    /// one (an XML element, a settings key, a logger name).
    /// </summary>
    public static class el
    {
        public static string azs(int id)
        {
            return "s" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
