using System.Diagnostics;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;

namespace MelveVia.Migrate.Migration.MigrationProcess.Controllers;

/// <summary>
/// The launching half of the thread controller: one migration worker process a user, below normal
/// priority, with its job in environment variables.
/// </summary>
public partial class ThreadController
{
    /// <summary>
    /// Checks the user's items, runs the pre-migration script and starts the user's worker,
    /// unless the run only checks users, the user failed a pre-migration step or the migration is
    /// stopping; the caller hears of the user either way.
    /// </summary>
    private void StartMigration(GoogleAdminService adminService, GoogleAdminService exportAdminService,
        GoogleCalendarResourceService calendarResourceService, UserConfiguration user, bool remigrate, string skipId,
        bool enableTrace)
    {
        try
        {
            CheckUsersState(adminService, exportAdminService, calendarResourceService, user);
            if (CheckUsersOnly || user.PreMigrationStepFail || Core.Controller.Stop)
            {
                UpdateStatus(user.ImportName, true);
                return;
            }

            RunPreMigrationScript(user);
            var vars = BuildMigrationEnvVars(user.ImportName, CheckUsersOnly, remigrate ? "remigrate" : null, enableTrace);
            if (skipId != null)
            {
                vars[EnvVariableBuilder.CMSKIPID] = skipId;
            }

            var process = ProcessUtils.CreateProcessWithEnvironmentVariables(StrMigrationWorker, vars);
            lock (_processListLock)
            {
                process.Start();
                process.PriorityClass = ProcessPriorityClass.BelowNormal;
                _processList[user.ImportName] = process;
            }

            _logger.Info("Started the worker of {User} ({ProcessId})", user.ImportName, process.Id);
            UpdateStatus(user.ImportName, false);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to start the worker of {User}", user.ImportName);
            _statisticsManager.GetUserStatistics(_configuration, user.ImportName).UpdateStatus($"Error starting item: {ex.Message}", MigrationState.Aborted);
            UpdateStatus(user.ImportName, true);
        }
    }
}
