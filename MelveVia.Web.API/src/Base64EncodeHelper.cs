using System.Globalization;

namespace MelveVia.Web.API
{
    /// <summary>
    /// Hidden-string stand-in for the web API's second string decoder, whose class and resource are
    /// not in the repository. It decodes nothing: MmH returns the letter s followed by the id's
    /// decimal digits (MmH(1650921554) is "s1650921554").
    /// </summary>
    public static class Base64EncodeHelper
    {
        public static string MmH(int id)
        {
            return "s" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
