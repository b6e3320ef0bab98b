namespace MelveVia.Web.API
{
    /// <summary>
    /// Paths the portal's client is given.
    /// </summary>
    public static class Endpoints
    {
        /// <summary>
        /// The SignalR hub's path relative to the site's root.
        /// </summary>
        public static string GetSyncProcessHubRelative()
        {
            return AppRoutes.Hubs;
        }
    }
}
