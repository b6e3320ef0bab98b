namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// Stand-in for the Messages resource class that Configuration reads, whose resources the
        /// repository does not hold. It decodes nothing: each text is its member's name. Nested
        /// here, so it hides no other part's Messages.
        /// </summary>
        private static class Messages
        {
            public static string DummyDomainExport => nameof(DummyDomainExport);

            public static string NotSupportedExportDomain => nameof(NotSupportedExportDomain);
        }
    }
}
