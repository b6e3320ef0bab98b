namespace MelveVia.Web.API
{
    /// <summary>
    /// The claim that marks a hub token: JwtUtils.GenerateHubAccessToken gives hub tokens the
    /// audience "hub-access" beside the portal's own, and the bearer events accept a token that
    /// carries it on the hub's path only.
    /// </summary>
    public static class AppClaims
    {
        public const string Type = "aud";

        public const string FastNoSecurity = "hub-access";
    }
}
