/*
 * Manages Windows services through the "sc" command-line tool, run with CliWrap. GetServiceInfo
 * turns the text output of "sc query" into an exists flag and a ServiceState, and reports failures
 * only through its result. The install, start, stop and delete methods use CliWrap's default
 * validation, so a nonzero exit code becomes an exception that is logged and rethrown; Stop can
 * optionally swallow it. These methods return as soon as sc exits, so callers poll GetServiceInfo
 * to wait for the new state.
 */
using CliWrap;
using CliWrap.Buffered;
using MelveVia.Installer.Utils.Interfaces;
using MelveVia.Installer.Utils.Models;
using NLog;

namespace MelveVia.Installer.Utils.Services
{
    /// <summary>
    /// Service controller.
    /// </summary>
    internal class ServiceController : IServiceController
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("ServiceController");
        /// <summary>
        /// Stopped state.
        /// </summary>
        private const string STOPPED = "STOPPED";
        /// <summary>
        /// Start pending state.
        /// </summary>
        private const string START_PENDING = "START_PENDING";
        /// <summary>
        /// Stop pending state.
        /// </summary>
        private const string STOP_PENDING = "STOP_PENDING";
        /// <summary>
        /// Running state.
        /// </summary>
        private const string RUNNING = "RUNNING";
        /// <summary>
        /// Continue pending state.
        /// </summary>
        private const string CONTINUE_PENDING = "CONTINUE_PENDING";
        /// <summary>
        /// Pause pending state.
        /// </summary>
        private const string PAUSE_PENDING = "PAUSE_PENDING";
        /// <summary>
        /// Paused state.
        /// </summary>
        private const string PAUSED = "PAUSED";

        public async Task<(bool serviceExists, ServiceState serviceState)> GetServiceInfo(string serviceName)
        {
            ArgumentException.ThrowIfNullOrEmpty(serviceName);
            // The result starts as (false, None) and is returned unchanged on any failure path.
            var stateResult = (false, ServiceState.None);
            try
            {
                // Validation is turned off so that a nonzero exit code comes back as a result,
                // letting the code below inspect it instead of catching an exception.
                var result = await Cli.Wrap("sc")
                .WithArguments(["query", serviceName])
                .WithValidation(CommandResultValidation.None)
                .ExecuteBufferedAsync();

                // A service counts as existing only when the exit code is 0 and the output
                // contains "SERVICE_NAME".
                if (result.ExitCode == 0 && result.StandardOutput.Contains("SERVICE_NAME"))
                {
                    stateResult.Item1 = true;

                    // Finds the first line whose trimmed text starts with "STATE", for example
                    // "STATE              : 4  RUNNING".
                    var line = result.StandardOutput
                        .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                        .FirstOrDefault(line => line.TrimStart().StartsWith("STATE"));

                    // If there is no STATE line, the result is (true, None): the service exists
                    // but its state is unknown.
                    if (line is null)
                        return stateResult;

                    // The checks ignore case and the first match wins. A line that matches none of
                    // the seven names leaves the state as None.
                    if (line.Contains(STOPPED, StringComparison.InvariantCultureIgnoreCase))
                        stateResult.Item2 = ServiceState.Stopped;
                    else if (line.Contains(START_PENDING, StringComparison.InvariantCultureIgnoreCase))
                        stateResult.Item2 = ServiceState.StartPending;
                    else if (line.Contains(STOP_PENDING, StringComparison.InvariantCultureIgnoreCase))
                        stateResult.Item2 = ServiceState.StopPending;
                    else if (line.Contains(RUNNING, StringComparison.InvariantCultureIgnoreCase))
                        stateResult.Item2 = ServiceState.Running;
                    else if (line.Contains(CONTINUE_PENDING, StringComparison.InvariantCultureIgnoreCase))
                        stateResult.Item2 = ServiceState.ContinuePending;
                    else if (line.Contains(PAUSE_PENDING, StringComparison.InvariantCultureIgnoreCase))
                        stateResult.Item2 = ServiceState.PausePending;
                    else if (line.Contains(PAUSED, StringComparison.InvariantCultureIgnoreCase))
                        stateResult.Item2 = ServiceState.Paused;
                }
                else if (result.ExitCode == 1060)
                {
                    // Exit code 1060 is logged as a missing service. Any other nonzero code
                    // returns (false, None) without logging.
                    _logger.Trace("Service does not exists as an installed service");
                }
            }

            catch (Exception ex)
            {
                // Exceptions, such as sc failing to start, are logged and swallowed, so callers
                // see (false, None).
                _logger.Error(ex);
            }

            return stateResult;
        }

        public async Task InstallService(string serviceName, string executableFileName)
        {
            ArgumentException.ThrowIfNullOrEmpty(serviceName);
            ArgumentException.ThrowIfNullOrEmpty(executableFileName);
            try
            {
                _logger.Trace($"Installing service ({serviceName}/{executableFileName})...");
                // The executable is resolved against the application's base directory. sc expects
                // "binPath=" and "start=" as separate tokens, each followed by its own value.
                var path = Path.Combine(AppContext.BaseDirectory, executableFileName);
                // The service is created with start type auto. A nonzero exit, for example because
                // the service already exists, throws.
                await Cli.Wrap("sc")
                    .WithArguments(["create", serviceName, "binPath=", path, "start=", "auto"])
                    .ExecuteAsync();
                _logger.Trace("Service installed");
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Install service error");
                throw;
            }
        }

        public async Task Start(string serviceName)
        {
            ArgumentException.ThrowIfNullOrEmpty(serviceName);
            try
            {
                _logger.Trace($"Starting service ({serviceName})...");
                await Cli.Wrap("sc")
                    .WithArguments(["start", serviceName])
                    .ExecuteAsync();
                _logger.Trace("Service started");
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Start service error");
                throw;
            }
        }

        /// <summary>
        /// With ignoreError set, a failed stop is logged but does not reach the caller.
        /// </summary>
        public async Task Stop(string serviceName, bool ignoreError = false)
        {
            ArgumentException.ThrowIfNullOrEmpty(serviceName);
            try
            {
                _logger.Trace($"Stopping service ({serviceName})...");
                await Cli.Wrap("sc")
                    .WithArguments(["stop", serviceName])
                    .ExecuteAsync();
                _logger.Trace("Service stopped");
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Stop service error");
                if (!ignoreError)
                    throw;
            }
        }

        public async Task UninstallService(string serviceName)
        {
            ArgumentException.ThrowIfNullOrEmpty(serviceName);
            try
            {
                _logger.Trace($"Uninstalling service ({serviceName})...");
                // Any nonzero exit from the delete command throws and is rethrown to the caller.
                await Cli.Wrap("sc")
                    .WithArguments(["delete", serviceName])
                    .ExecuteAsync();
                _logger.Trace("Service uninstalled");
            }

            catch (Exception ex)
            {
                _logger.Error(ex, "Uninstall service error");
                throw;
            }
        }
    }
}
