/*
 * Declares history records that carry a user id, an id and a hash, and a manager that saves such
 * results and asks whether one exists for a user and id.
 */
namespace MelveVia.Migrate.Migration.Core;

public interface IMigrationHistory
{
    string UserId { get; set; }
    string Id { get; set; }
    string Hash { get; set; }

    bool Save(bool allowUpdate);
}

public interface IMigrationHistoryWorkerManager
{
    /// <summary>
    /// When the optional arguments are left out, the call records a Mail-type result of size 0 with
    /// the success code and an empty hash.
    /// </summary>
    void SaveHistoryResult(Configuration configuration, string userId, string id, string hash = "", MessageType resultType = MessageType.Mail, long size = 0, int resultCode = ItemResult.RESULT_SUCCESS);
    bool HadHistoryResult(Configuration configuration, string userId, string id);
    /// <summary>
    /// This overload also hands back a hash through the out parameter.
    /// </summary>
    bool HadHistoryResult(Configuration configuration, string userId, string id, out string hash);
}
