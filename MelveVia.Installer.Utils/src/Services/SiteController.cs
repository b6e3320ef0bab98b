/*
 * Configures IIS through appcmd.exe and removes 8.3 short file names with fsutil.exe. Both tools
 * are found in the Windows System folder, and each path is resolved the first time it is needed
 * and then cached. Every public method logs failures and swallows them, so the installer
 * continues. The name checks in the app pool and site methods throw before their try block, while
 * RemoveShortFileNames only warns and returns when it gets an empty path.
 */
using CliWrap;
using CliWrap.Buffered;
using MelveVia.Installer.Utils.Interfaces;
using NLog;

namespace MelveVia.Installer.Utils.Services
{
    /// <summary>
    /// Site controller.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="SiteController"/> class.
    /// </remarks>
    internal class SiteController : ISiteController
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("SiteController");
        /// <summary>
        /// Applicaton command line path.
        /// </summary>
        private string _appCmdPath = string.Empty;
        /// <summary>
        /// FSUtil executable that is used to manipulate NTFS attributes.
        /// </summary>
        private string _fsutilPath = string.Empty;

        /// <summary>
        /// Stop and start run one after the other with default validation. If the stop command
        /// exits nonzero it throws, the start is skipped, and the error is only logged.
        /// </summary>
        public async Task RestartAppPool(string appPoolName)
        {
            ArgumentException.ThrowIfNullOrEmpty(appPoolName);
            try
            {
                _logger.Trace($"Restart application pool '{appPoolName}'");
                await Cli.Wrap(AppCmdPath)
                    .WithArguments(["stop", "apppool", $"/apppool.name:{appPoolName}"])
                    .ExecuteAsync();
                await Cli.Wrap(AppCmdPath)
                    .WithArguments(["start", "apppool", $"/apppool.name:{appPoolName}"])
                    .ExecuteAsync();
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Restart application pool error");
            }
        }

        /// <summary>
        /// Uses the same stop-then-start sequence as RestartAppPool, but for a site; a failing stop
        /// also skips the start here.
        /// </summary>
        public async Task RestartSite(string siteName)
        {
            ArgumentException.ThrowIfNullOrEmpty(siteName);
            try
            {
                _logger.Trace($"Restart site '{siteName}'");
                await Cli.Wrap(AppCmdPath)
                    .WithArguments(["stop", "site", $"/site.name:{siteName}"])
                    .ExecuteAsync();
                await Cli.Wrap(AppCmdPath)
                    .WithArguments(["start", "site", $"/site.name:{siteName}"])
                    .ExecuteAsync();
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Restart application pool error");
            }
        }

        public async Task SetupAppPool(string appPoolName)
        {
            ArgumentException.ThrowIfNullOrEmpty(appPoolName);
            try
            {
                _logger.Trace($"Configure managed runtime version as 'No Managed Code' for application pool '{appPoolName}'");
                // An empty value after "/managedRuntimeVersion:" sets the pool to no managed
                // runtime, as the log line above describes.
                await Cli.Wrap(AppCmdPath)
                    .WithArguments(["set", "apppool", appPoolName, "/managedRuntimeVersion:"])
                    .ExecuteAsync();
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Setup application pool error");
            }
        }

        /// <summary>
        /// Each problem found here (no path, missing folder, missing fsutil, nonzero exit,
        /// exception) ends as a warning and never as an error.
        /// </summary>
        public async Task RemoveShortFileNames(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                _logger.Warn("No folder path supplied, skipping short file name removal");
                return;
            }

            try
            {
                _logger.Trace($"Removing 8.3 short file names from '{folderPath}'");

                if (!Directory.Exists(folderPath))
                {
                    _logger.Warn($"Folder '{folderPath}' does not exist, skipping short file name removal");
                    return;
                }

                var fsutil = FsutilPath;
                if (!File.Exists(fsutil))
                {
                    _logger.Warn($"fsutil not found at '{fsutil}', skipping short file name removal");
                    return;
                }

                // /s = process subdirectories, /f = force
                var result = await Cli.Wrap(fsutil)
                    .WithArguments(["8dot3name", "strip", "/s", "/f", folderPath])
                    .WithValidation(CommandResultValidation.None)
                    .ExecuteBufferedAsync();

                // Validation is off for this call, so a nonzero exit does not throw; it is logged
                // together with both output streams.
                if (result.ExitCode == 0)
                    _logger.Trace("8.3 short file name removal completed");
                else
                    _logger.Warn($"fsutil returned exit code {result.ExitCode} while stripping short file names. Output: {result.StandardOutput} {result.StandardError}");
            }

            catch (Exception ex)
            {
                // Not fatal - the deployment continues even if this fails
                _logger.Warn(ex, "Remove short file names error");
            }
        }

        /// <summary>
        /// Get applicaton command line.
        /// </summary>
        private string AppCmdPath
        {
            get
            {
                // The path is built on first use, for example System32\inetsrv\appcmd.exe under
                // the Windows folder, and reused after that.
                if (string.IsNullOrEmpty(_appCmdPath))
                {
                    var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    _appCmdPath = Path.Combine(systemPath, @"inetsrv\appcmd.exe");
                }

                return _appCmdPath;
            }
        }

        /// <summary>
        /// Gets fsutil path.
        /// </summary>
        private string FsutilPath
        {
            get
            {
                // Cached the same way as AppCmdPath, pointing to fsutil.exe directly in the System
                // folder.
                if (string.IsNullOrEmpty(_fsutilPath))
                {
                    var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    _fsutilPath = Path.Combine(systemPath, "fsutil.exe");
                }

                return _fsutilPath;
            }
        }
    }
}
