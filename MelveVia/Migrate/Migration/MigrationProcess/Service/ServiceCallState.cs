/*
 * Three states of a service call: in progress, succeeded or failed.
 */
namespace MelveVia.Migrate.Migration.MigrationProcess.Service
{
    public enum ServiceCallState
    {
        InProgress,
        Success,
        Failed
    }
}
