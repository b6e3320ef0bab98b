using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for managing Office Co-Existence migration migration flows
    /// </summary>
    public interface IOfficeCoExistenceService
    {
        /// <summary>
        /// Starts extracting active users default email addresses from the destination tenant
        /// </summary>
        /// <param name="options">The options for setting up the migration</param>
        /// <exception cref="InvalidSettingsException">If any of the necessary settings for migration are incorrect or missing</exception>
        void Start(StartOfficeCoExistence options);

        /// <summary>
        /// Stops the migration that is currently running for given customer's project
        /// </summary>
        /// <param name="options">Stop options</param>
        /// <exception cref="InvalidSettingsException">If any of the necessary settings for migration are incorrect or missing</exception>
        void Stop(StopOfficeCoExistence options);
    }
}
