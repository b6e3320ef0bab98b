namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    /// <summary> Interface for a factory, which returns appropriate implementation of <see cref="IImportMonitor"/> for a given configuration. </summary>

    public interface IImportMonitorFactory
    {
        /// <summary>
        /// When preventInitialisation is true, the monitor is returned without running its usual
        /// setup, for example to skip dedup prefetching.
        /// </summary>
        IImportMonitor GetImportMonitor(Configuration configuration, UserConfiguration user, IUserStatistics statistics, bool preventInitialisation = false);
    }
}
