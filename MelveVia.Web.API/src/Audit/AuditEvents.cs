namespace MelveVia.Web.API.Audit
{
    /// <summary>
    /// Audit message keys of the helpers that audit their own errors.
    /// </summary>
    public static class AuditEvents
    {
        public const string GetUserInfo = nameof(GetUserInfo);
    }
}
