/*
 * Nests a private callback delegate type and a single-flag state struct inside the context
 * service.
 */
using MelveVia.Migrate.Common.clo12;

namespace MelveVia.Migrate.Migration.Imap.Persistence;

internal sealed partial class ImapMigrationContextService
{
    private delegate void ContextCallback(ImapMigrationContextService service, cy value);

    private struct ContextState
    {
        public bool IsSet;
    }
}
