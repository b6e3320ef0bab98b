/*
 * Converts the gRPC process state into the core migration state through a chain of separate
 * equality checks. Each input can match at most one check, and any input none of them names falls
 * through to the default value.
 */
namespace MelveVia.Migrate.Migration.MigrationProcess
{
    /// <summary>
    /// Provides extension methods.
    /// </summary>
    public static class Extensions
    {
        public static MelveVia.Migrate.Migration.Core.MigrationState ToMigrationState(this MelveVia.Grpc.Common.Models.Enums.MigrationProcessState state)
        {
            // Stays at the enum's zero value when the state matches none of the checks below, so
            // an unlisted gRPC state is returned as that zero value rather than rejected.
            var result = default(Core.MigrationState);

            if (state == Grpc.Common.Models.Enums.MigrationProcessState.Failed)
            {
                result = Core.MigrationState.Failed;
            }

            if (state == Grpc.Common.Models.Enums.MigrationProcessState.Analysis)
            {
                result = Core.MigrationState.Analysis;
            }

            if (state == Grpc.Common.Models.Enums.MigrationProcessState.Idle)
            {
                result = Core.MigrationState.Idle;
            }

            if (state == Grpc.Common.Models.Enums.MigrationProcessState.Stopped)
            {
                result = Core.MigrationState.Stopped;
            }

            if (state == Grpc.Common.Models.Enums.MigrationProcessState.Completed)
            {
                result = Core.MigrationState.Completed;
            }

            // Starting and Running have no core counterpart here, so both are reported as Idle.
            if (state == Grpc.Common.Models.Enums.MigrationProcessState.Starting)
            {
                result = Core.MigrationState.Idle;
            }

            if (state == Grpc.Common.Models.Enums.MigrationProcessState.Running)
            {
                result = Core.MigrationState.Idle;
            }

            return result;
        }
    }
}
