using System.Globalization;

namespace MelveVia.Web.API
{
    /// <summary>
    /// Hidden-string stand-in for the web API's string decoder, whose class and resource are not in
    /// the repository. It decodes nothing: sp returns the letter s followed by the id's decimal
    /// digits (sp(1650957717) is "s1650957717"), which is still a valid name where the code needs
    /// one (a settings key, a route, a policy or claim name).
    /// </summary>
    public static class e
    {
        public static string sp(int id)
        {
            return "s" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
