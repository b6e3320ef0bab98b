namespace MelveVia.Installer.Utils.Interfaces;

/// <summary>
/// Manipulating IIS sites and application pools
/// </summary>
interface ISiteController
{
    /// <summary>
    /// Creates or updates an IIS Application Pool with the specified settings.
    /// </summary>
    /// <param name="appPoolName">The name of the IIS Application Pool.</param>
    Task SetupAppPool(string appPoolName);

    /// <summary>
    /// Restarts the specified IIS Application Pool.
    /// </summary>
    /// <param name="appPoolName">The name of the Application Pool to restart.</param>
    Task RestartAppPool(string appPoolName);

    /// <summary>
    /// Restarts the specified IIS site.
    /// </summary>
    /// <param name="siteName">The name of the IIS site to restart.</param>
    Task RestartSite(string siteName);

    /// <summary>
    /// Remove short file names to pass Security Scans and Fortify
    /// </summary>
    public Task RemoveShortFileNames(string folderPath);
}
