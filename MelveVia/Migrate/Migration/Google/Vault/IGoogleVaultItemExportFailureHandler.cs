/*
 * Declares a handler that receives a failed Vault item's id, message type and error message.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Vault;

public interface IGoogleVaultItemExportFailureHandler
{
    void HandleFailure(string id, MessageType messageType, string errorMessage);
}
