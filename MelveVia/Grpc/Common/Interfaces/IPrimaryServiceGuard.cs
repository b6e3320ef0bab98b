namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service that guards the primary migration service instances.
    /// </summary>
    public interface IPrimaryServiceGuard
    {
        /// <summary>
        /// updateAliveStatus defaults to true, which also refreshes the alive mark on registration.
        /// </summary>
        void RegisterPrimaryService(bool updateAliveStatus = true);

        /// <summary>
        /// Checked before starting, so that only one primary runs at a time.
        /// </summary>
        bool IsThereRunningPrimaryService();

        string GetPrimaryServiceHost();

        string GetPrimaryServiceUrl();
    }
}
