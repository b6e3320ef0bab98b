/*
 * Declares a factory that builds a log stream generator from a storage location manager, a log
 * type and an application name.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for downloading log files
    /// </summary>
    public interface ILogProviderFactory
    {
        /// <summary>
        /// Only the first three arguments are required. The customer id defaults to Guid.Empty, the
        /// string filters default to null, and parallel mode is off with type All.
        /// </summary>
        ILogProvider CreateLogProvider(
            IStorageLocationManager locationManager,
            LogType type,
            string applicationName,
            Guid customerId = new Guid(),
            string configurationId = null,
            string configurationName = null,
            string exportUserName = null,
            bool parallelMigrationMode = false,
            ParallelMigrationType parallelMigrationType = ParallelMigrationType.All);
    }
}
