namespace ObbeNo.Common.Utils;

public static class SystemConstants
{
    /// <summary>
    /// The manifest resource the help links fall back to when the knowledge base cannot be read.
    /// No such resource ships, so the fallback is the default base URL alone.
    /// </summary>
    public const string HelpLinksJsonResource = "MelveVia.Web.API.HelpLinks.json";
}
