namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Stand-in for the Messages resource class, whose resources the repository does not hold. It
    /// decodes nothing: each text is its member's name (shared PLAN, hidden strings).
    /// </summary>
    internal static class Messages
    {
        public static string DummyDomainExport => nameof(DummyDomainExport);

        public static string NotSupportedExportDomain => nameof(NotSupportedExportDomain);
    }
}
