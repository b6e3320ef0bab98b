/*
 * Records Vault item export failures for a single user by forwarding each failure, with the stored
 * configuration, statistics and user id, to ItemResult.RecordItemExportFailure.
 */
using Newtonsoft.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class GoogleVaultItemExportFailureHandler : IGoogleVaultItemExportFailureHandler
{
    private readonly Configuration mConfiguration;
    private readonly IUserStatistics mUserStatistics;
    private readonly string mUserId;

    public GoogleVaultItemExportFailureHandler(
        Configuration configuration,
        IUserStatistics userStatistics,
        string userId)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
        // The user id is attached to every failure this handler records.
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));

        mConfiguration = configuration;
        mUserStatistics = userStatistics;
        mUserId = userId;
    }

    public void HandleFailure(string id, MessageType messageType, string errorMessage)
    {
        // Both the id and the message must be non-empty; the Drive error handling skips blank ids
        // before it calls this.
        ThrowIf.Argument.IsEmpty(id, nameof(id));
        ThrowIf.Argument.IsEmpty(errorMessage, nameof(errorMessage));

        ItemResult.RecordItemExportFailure(
            mConfiguration,
            id,
            mUserId,
            messageType,
            errorMessage,
            mUserStatistics);
    }
}
