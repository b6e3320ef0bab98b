namespace MelveVia.Web.API
{
    /// <summary>
    /// Routes the authentication code checks against.
    /// </summary>
    public static class AppRoutes
    {
        /// <summary>
        /// The SignalR hub's path, as Program maps it; only hub tokens are accepted under it.
        /// </summary>
        public static readonly string Hubs = "/" + e.sp(1650980808);
    }
}
