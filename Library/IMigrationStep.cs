/*
 * Declares one migration unit that exposes a message id, original size and name, migrates data for
 * a named user through a service, and reports or verifies its result.
 */
#pragma warning disable 1591
#pragma warning disable 1573

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;

interface IMigrationStep
{
    string GetMessageId();
    long GetOriginalSize();
    string GetName();
    void Migrate(ZimbraService service, string userName);
    bool CanHandle(string value);
    bool TryReport(IUserStatistics statistics);
    bool Verify(bool force, IDbAccess dbAccess);
}
