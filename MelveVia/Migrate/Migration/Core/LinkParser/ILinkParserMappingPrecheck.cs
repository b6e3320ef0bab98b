namespace MelveVia.Migrate.Migration.Core.LinkParser
{
    /// <summary>
    /// Checks link parser mappings before a run.
    /// </summary>
    public interface ILinkParserMappingPrecheck
    {
        /// <summary>Return false to skip precheck (caller treats as success).</summary>
        bool IsApplicable(Configuration configuration, UserConfiguration user, bool checkUsersOnly);
        /// <summary>
        /// Check is meant to be called only when IsApplicable has returned true.
        /// </summary>
        void Check(Configuration configuration, UserConfiguration user);
    }
}
