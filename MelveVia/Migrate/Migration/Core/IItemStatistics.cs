/*
 * Posts status messages, with or without a state, and exposes user statistics.
 */
namespace MelveVia.Migrate.Migration.Core;

public interface IItemStatistics
{
    IUserStatistics UserStatistics { get; }

    void UpdateStatus(string message);
    void UpdateStatus(string message, MigrationState state);
}
