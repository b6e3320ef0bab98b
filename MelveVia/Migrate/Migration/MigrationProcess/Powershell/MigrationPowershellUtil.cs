/*
 * Runs migration PowerShell scripts against Exchange for session setup, per-user pre-migration
 * checks or user creation, session teardown, and reading and setting mailbox delegates. Each
 * public entry point fills an ExecutePowershellParameters and hands it to
 * ExecutePowerShellPipeline. That method skips empty scripts and serializes every run through one
 * static lock. ExecutePowerShell then picks executors, loads the Exchange remote script, runs the
 * target script and wraps the output or exception in a PowershellExecuteResult. Init scripts run
 * on every executor the factory holds for the domain, and other scripts run on one executor.
 * Teardown ends by disposing the domain's single executor, so it belongs after the init and
 * per-user runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.PowerShell;
using NLog;

namespace MelveVia.Migrate.Migration.MigrationProcess.Powershell
{
    public static class MigrationPowershellUtil
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationPowershellUtil));
        /// <summary>
        /// Static, so every PowerShell run in the process waits for the previous one, across all
        /// configurations and domains.
        /// </summary>
        private static readonly object ExecutionLock = new object();
        /// <summary>
        /// Returns a success result without running anything when configuration is null or is not
        /// an Exchange web-service import; otherwise defers to TryRunInitScript.
        /// </summary>
        public static PowershellExecuteResult TryRunInitScriptExchange(IStatisticsManager statisticsManager, Configuration configuration, bool checkUsersOnly, bool isImport = true)
        {
            var execResult = new PowershellExecuteResult(true);
            if (configuration != null && configuration.IsExchangeWsImport())
            {
                execResult = TryRunInitScript(statisticsManager, configuration, checkUsersOnly, isImport);
            }
            return execResult;
        }
        /// <summary>
        /// Runs an init script only for check-only runs, user creation or delegate migration, and
        /// otherwise returns a plain success. Exchange Online gets Init-Session.ps1 and anything
        /// else gets Init-LocalSystemSession.ps1. The configuration is dereferenced, so it must not
        /// be null.
        /// </summary>
        public static PowershellExecuteResult TryRunInitScript(IStatisticsManager statisticsManager, Configuration configuration, bool checkUsersOnly, bool isImport = true)
        {
            var execResult = new PowershellExecuteResult(true);

            if (checkUsersOnly || configuration.ExchangeWsCreateUsers || PlatformHelper.ShouldMigrateDelegates(configuration))
            {
                if (configuration.IsExchangeOnline(true))
                {
                    execResult = RunInitScript(statisticsManager, configuration, checkUsersOnly, "Init-Session.ps1", isImport);
                }
                else
                {
                    execResult = RunInitScript(statisticsManager, configuration, checkUsersOnly, "Init-LocalSystemSession.ps1", isImport);
                }
            }

            return execResult;
        }
        /// <summary>
        /// Flags the call as an init call, so ExecutePowerShell runs the script on every executor
        /// for the domain, and builds the replacement variables with no migration item. With
        /// throwException false, a failure comes back as an unsuccessful result rather than as an
        /// exception.
        /// </summary>
        public static PowershellExecuteResult RunInitScript(IStatisticsManager statisticsManager, Configuration configuration, bool checkUsersOnly, string script, bool isImport = true, bool throwException = false)
        {
            return ExecutePowerShellPipeline(statisticsManager,
                new ExecutePowershellParameters
                {
                    CheckUsersOnly = checkUsersOnly,
                    Configuration = configuration,
                    ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, null, isImport),
                    Script = script,
                    Step = "Init",
                    IsInitOrTeardownSessionCall = true,
                    ThrowException = throwException,
                    UseLegacyExecution = true
                },
                isImport);
        }
        /// <summary>
        /// Decides without running anything whether init is needed. It mirrors
        /// TryRunInitScriptExchange plus TryRunInitScript, but takes the create-user choice from
        /// createUser instead of configuration.ExchangeWsCreateUsers.
        /// </summary>
        public static bool CheckRunInitScript(Configuration configuration, bool checkUsersOnly, bool createUser)
        {
            if (configuration != null && configuration.IsExchangeWsImport())
            {
                // Init certain variables that are used in the various user migration scripts for group and public folder migration
                if (checkUsersOnly || createUser || PlatformHelper.ShouldMigrateDelegates(configuration))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Skips groups, public folders, Microsoft Team group imports and rooms, so only other
        /// mailbox types get the per-user pre-migration script.
        /// </summary>
        public static void TryRunPreMigrationScriptExchange(IStatisticsManager statisticsManager, Configuration configuration, UserConfiguration item, bool checkUsersOnly)
        {
            if (configuration != null && configuration.IsExchangeWsImport() && !item.IsGroupOrPublicFolder() && !item.IsMicrosoftTeamGroupImport() && item.ObjectType != UserType.Room)
            {
                TryRunPreMigrationScript(statisticsManager, configuration, item, checkUsersOnly);
            }
        }
        public static void TryRunPreMigrationScript(IStatisticsManager statisticsManager, Configuration configuration, UserConfiguration item, bool checkUsersOnly)
        {
            var useLegacy = true;

            // userStats may be null, so every status update below is guarded, while
            // PreMigrationStepFail on the item is set either way.
            var userStats = statisticsManager.GetUserStatistics(configuration, item.ImportName);
            // mark status as pre-morteem in progress
            if (userStats != null)
            {
                userStats.UpdateStatus("Current Step: PreMorteem", MigrationState.InProgress);
            }
            // Cleared first so that a failure flag left from an earlier run of the same item does
            // not survive a successful pass; only the failure branches set it back to true.
            item.PreMigrationStepFail = false;
            // Check-only runs use the pre-check script. Otherwise the user-creation script runs
            // only when users are created, and with neither the method leaves only the in-progress
            // status behind.
            if (checkUsersOnly)
            {
                var execResult = ExecutePowerShellPipeline(statisticsManager,
                    new ExecutePowershellParameters
                    {
                        Configuration = configuration,
                        MigrationItem = item,
                        CheckUsersOnly = checkUsersOnly,
                        ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, item),
                        Script = "Pre-Check-Morteem.ps1",
                        Step = "Pre-Check",
                        UseLegacyExecution = useLegacy
                    });
                // On failure ExecutePowerShell has already written a longer failed status, and
                // this overwrites it with the bare error message. On success ExecutePowerShell has
                // already set the check-only success status.
                if (!execResult.Success)
                {
                    if (userStats != null)
                    {
                        userStats.UpdateStatus(execResult.ErrorMessage, MigrationState.Failed);
                    }
                    item.PreMigrationStepFail = true;
                    return;
                }
            }
            else if (configuration.ExchangeWsCreateUsers)
            {
                // sanity check
                if (string.IsNullOrWhiteSpace(item.GivenName) || string.IsNullOrWhiteSpace(item.FamilyName))
                {
                    var msg = "Given Name and Family Name must not be empty";
                    if (userStats != null)
                    {
                        userStats.UpdateStatus(msg, MigrationState.Failed);
                    }
                    Logger.Error(msg);
                    item.PreMigrationStepFail = true;
                    return;
                }

                var execResult = ExecutePowerShellPipeline(statisticsManager,
                    new ExecutePowershellParameters
                    {
                        Configuration = configuration,
                        MigrationItem = item,
                        CheckUsersOnly = checkUsersOnly,
                        ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, item),
                        Script = "Pre-UserMorteem.ps1",
                        Step = "Pre-User",
                        UseLegacyExecution = useLegacy
                    });

                if (!execResult.Success)
                {
                    if (userStats != null)
                    {
                        userStats.UpdateStatus(execResult.ErrorMessage, MigrationState.Failed);
                    }
                    item.PreMigrationStepFail = true;
                }
            }
        }
        /// <summary>
        /// Passes createUser as true, so for an Exchange web-service import the teardown always
        /// runs, whatever the create-users setting is.
        /// </summary>
        public static void TryRunFinalizeScriptExchange(IStatisticsManager statisticsManager, Configuration configuration, bool checkUsersOnly, bool isImport = true)
        {
            if (configuration != null && configuration.IsExchangeWsImport())
            {
                TryRunFinalizeScript(statisticsManager, configuration, checkUsersOnly, true, isImport);
            }
        }
        /// <summary>
        /// Not flagged as an init call, so the teardown script runs on one executor from
        /// GetApplicableExecuter rather than on all of them. The configuration is dereferenced for
        /// the script choice and the domain.
        /// </summary>
        public static void TryRunFinalizeScript(IStatisticsManager statisticsManager, Configuration configuration, bool checkUsersOnly, bool createUser, bool isImport = true)
        {
            if (checkUsersOnly || createUser)
            {

                ExecutePowerShellPipeline(statisticsManager,
                    new ExecutePowershellParameters
                    {
                        Configuration = configuration,
                        CheckUsersOnly = checkUsersOnly,
                        Script = configuration.IsExchangeOnline(true) ? "Teardown-Session.ps1" : "Teardown-LocalSystemSession.ps1",
                        ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, null, isImport),
                        Step = "TearDown",
                        UseLegacyExecution = true
                    },
                    isImport);
            }

            //Called on every migration, but our per migration powershell executors spend very little time doing things. Its safe.
            PowerShellExecutorFactory.DisposeSingleExecutor(isImport ? configuration.ImportDomain : configuration.ExportDomain);
        }
        /// <summary>
        /// Entry point for every run. isImport picks the import or export domain's executors,
        /// isMultiPsSession picks multi-session executors, and failMigrationOnException set to
        /// false turns a failure into a warning that leaves user status alone.
        /// </summary>
        public static PowershellExecuteResult ExecutePowerShellPipeline(
            IStatisticsManager statisticsManager,
            ExecutePowershellParameters parameters,
            bool isImport = true,
            bool isMultiPsSession = false,
            bool failMigrationOnException = true)
        {
            // A null or empty script returns success without taking the lock or loading anything.
            if (string.IsNullOrEmpty(parameters.Script))
            {
                Logger.Info("No Powershell script included. Skipping.");
                return new PowershellExecuteResult(true);
            }

            // The lock is held for the whole run, so a slow script blocks every other caller of
            // this class until it finishes.
            lock (ExecutionLock)
            {
                return ExecutePowerShell(statisticsManager, parameters, isImport, isMultiPsSession, failMigrationOnException);
            }
        }

        /// <summary>
        /// Any exception, including a failed snap-in load, lands in the catch. The catch turns it
        /// into a failed result unless ThrowException asks for a rethrow.
        /// </summary>
        private static PowershellExecuteResult ExecutePowerShell(IStatisticsManager iStatisticsManager, ExecutePowershellParameters parameters, bool isImport, bool isMultiPsSession, bool failMigrationOnException)
        {
            IUserStatistics userStat = null;
            string output = null;


            try
            {
                // User status is tracked only when both a migration item and a configuration are
                // present. Init and teardown calls carry no item, so they never update user
                // status.
                if (parameters.MigrationItem != null && parameters.Configuration != null)
                {
                    userStat = iStatisticsManager.GetUserStatistics(parameters.Configuration, parameters.MigrationItem.ImportName);
                }


                // Throwing here sends a load failure through the same catch as script errors.
                if (!AssemblyLoader.LoadAssembly("Microsoft.Exchange.Management.PowerShell.SnapIn"))
                {
                    throw new Exception("Unable to load required Powershell SnapIn module. Aborting.");
                }

                // ReplacementVars must not be null. The flag is added only when absent, so a value
                // the caller already supplied wins; without a configuration it defaults to "True".
                // The add changes the caller's list, so a reused list already carries the flag on
                // the next call.
                if (!parameters.ReplacementVars.Any(v => v.Name == "ValidateSSLCertificates"))
                {
                    var trustServerCert = true;
                    if (parameters.Configuration != null)
                    {
                        trustServerCert = parameters.Configuration.ValidateSSLCertificates;
                    }
                    parameters.ReplacementVars.Add(new NameValueStringPair
                    {
                        Name = "ValidateSSLCertificates",
                        Value = trustServerCert.ToString()
                    });
                }

                PowerShellExecuter psExecuter;
                if (parameters.IsInitOrTeardownSessionCall)
                {
                    //During ccMigration, if we re-spawn a new PowerShellExecuter for every init / tear down session call,
                    //we will encounter a whole new level of problems w/ managing exchange sessions.
                    //If pformMigration, we clean up after each call. 
                    var psExecuters = GetApplicableExecuters(parameters, isImport, isMultiPsSession);
                    var sb = new StringBuilder();
                    foreach (PowerShellExecuter executer in psExecuters)
                    {
                        // The Exchange remote-management script is invoked on each executor before
                        // the target script, on every call.
                        executer.PipelineInvoke("C:\\Program Files\\Microsoft\\Exchange Server\\V15\\bin\\RemoteExchange.ps1");
                        // UseLegacyExecution chooses between PipelineInvokeLegacy and
                        // PipelineInvokeParameterized, and both receive the same replacement
                        // variables.
                        var singleSessionOutput = parameters.UseLegacyExecution ?
                          executer.PipelineInvokeLegacy(parameters.Script, parameters.ReplacementVars)
                          : executer.PipelineInvokeParameterized(parameters.Script, parameters.ReplacementVars);

                        // Each executor's output is appended as its own line, so output holds one
                        // block per executor in the order the factory returned them.
                        sb.AppendLine(singleSessionOutput);
                        // Without a configuration the executor was created just for this call, so
                        // it is disposed here. Executors from the factory are left open for later
                        // calls.
                        if (parameters.Configuration == null)
                        {
                            executer.Dispose();
                        }

                    }
                    output = sb.ToString();
                }
                else
                {
                    // A non-init run uses one executor: the domain's single or multi-session
                    // executor, or a new one when there is no configuration.
                    psExecuter = GetApplicableExecuter(parameters, isImport, isMultiPsSession);
                    psExecuter.PipelineInvoke("C:\\Program Files\\Microsoft\\Exchange Server\\V15\\bin\\RemoteExchange.ps1");
                    output = parameters.UseLegacyExecution ?
                           psExecuter.PipelineInvokeLegacy(parameters.Script, parameters.ReplacementVars)
                           : psExecuter.PipelineInvokeParameterized(parameters.Script, parameters.ReplacementVars);

                    if (parameters.Configuration == null)
                    {
                        psExecuter.Dispose();
                    }
                }

                // The full script output is logged at Info level on every successful run.
                Logger.Info($"PowerShell execution result (user: {parameters.MigrationItem?.ImportName ?? "[unknown]"}, step: {parameters.Step}): {output}");

                // Only check-only runs report success to user status; normal runs leave the status
                // to the caller.
                if (parameters.CheckUsersOnly && userStat != null)
                {
                    userStat.UpdateStatus($"Check User Only - {parameters.Step} Script Executed Successfully", MigrationState.Success);
                }


                return new PowershellExecuteResult(true, null, output);
            }
            catch (Exception ex)
            {
                var msgTemplate = "failure during execution of [{0}-{1}] : {2}";
                var userId = parameters.MigrationItem?.ImportName ?? "[unknown]";

                // With failMigrationOnException the user's status is marked failed and the error
                // is logged; otherwise only a warning is logged, which is what both delegate calls
                // request.
                if (failMigrationOnException)
                {
                    if (userStat != null)
                    {
                        userStat.UpdateStatus($"Failure during execution of powershell script [{parameters.Step}] : {ex.Message}",
                            MigrationState.Failed);
                    }

                    Logger.Error(ex, string.Format(msgTemplate, userId, parameters.Step, ex.Message));
                }
                else
                {
                    Logger.Warn(ex, string.Format(msgTemplate, userId, parameters.Step, ex.Message));
                }

                if (parameters.ThrowException)
                {
                    // Rethrows the original exception with its stack trace, after the status and
                    // log entries above are already written.
                    throw;
                }

                // The failed result carries only the exception message, and any output produced
                // before the exception is dropped.
                return new PowershellExecuteResult(false, ex.Message);
            }
        }
        /// <summary>
        /// Init calls use every executor the factory holds for the domain, either multi-session or
        /// single. Without a configuration, a list with one new executor is returned, and the
        /// caller disposes it after use.
        /// </summary>
        private static IEnumerable<PowerShellExecuter> GetApplicableExecuters(ExecutePowershellParameters executePowershellParams, bool isImport, bool isMultiPsSession)
        {
            if (executePowershellParams.Configuration != null)
            {
                string domain = isImport ? executePowershellParams.Configuration.ImportDomain : executePowershellParams.Configuration.ExportDomain;
                if (isMultiPsSession)
                {
                    return PowerShellExecutorFactory.GetAllMultiExecutors(domain, 1);
                }
                return PowerShellExecutorFactory.GetAllSingleExecutors(domain);
            }
            return new List<PowerShellExecuter>() { new PowerShellExecuter() };
        }
        /// <summary>
        /// Single-executor counterpart of GetApplicableExecuters, used for every non-init run.
        /// </summary>
        private static PowerShellExecuter GetApplicableExecuter(ExecutePowershellParameters executePowershellParams, bool isImport, bool isMultiPsSession)
        {
            if (executePowershellParams.Configuration != null)
            {
                string domain = isImport ? executePowershellParams.Configuration.ImportDomain : executePowershellParams.Configuration.ExportDomain;
                if (isMultiPsSession)
                {
                    return PowerShellExecutorFactory.GetMultiExecutor(domain, 1);
                }
                return PowerShellExecutorFactory.GetSingleExecutor(domain);
            }
            return new PowerShellExecuter();
        }

        #region Mailbox Delegates
        /// <summary>
        /// Reads delegates on the export side: false is passed both to GetReplacementVariables and
        /// as isImport. failMigrationOnException is false, so a failure is only logged as a warning
        /// and leaves user status untouched.
        /// </summary>
        public static PowershellExecuteResult TryRunGetMailDelegatesScript(IStatisticsManager statisticsManager, Configuration configuration, UserConfiguration item)
        {
            string script = PowerShellScriptHelper.GetScript(PowershellUtilConstants.GetDelegatesScript, null);

            return ExecutePowerShellPipeline(statisticsManager,
                new ExecutePowershellParameters
                {
                    Configuration = configuration,
                    MigrationItem = item,
                    CheckUsersOnly = false,
                    ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, item, false),
                    Script = script,
                    Step = "GetDelegatesScript",
                    UseLegacyExecution = true
                }, false, false, false);
        }
        /// <summary>
        /// Sets one delegate on the import side. The delegate's user and type are appended as
        /// {{DelegateUser}} and {{DelegateType}} replacement variables on top of the standard set,
        /// and failures again only produce a warning.
        /// </summary>
        public static PowershellExecuteResult TryRunSetMailDelegatesScript(IStatisticsManager statisticsManager, Configuration configuration, UserConfiguration item, string delegateUser, string delegateType)
        {
            List<NameValueStringPair> replacementValues = PsReplacementVariables.GetReplacementVariables(configuration, item, true);
            replacementValues.Add(new NameValueStringPair { Name = "{{DelegateUser}}", Value = delegateUser });
            replacementValues.Add(new NameValueStringPair { Name = "{{DelegateType}}", Value = delegateType });

            string script = PowerShellScriptHelper.GetScript(PowershellUtilConstants.SetDelegatesScript, null);

            return ExecutePowerShellPipeline(statisticsManager,
                new ExecutePowershellParameters
                {
                    Configuration = configuration,
                    MigrationItem = item,
                    CheckUsersOnly = false,
                    ReplacementVars = replacementValues,
                    Script = script,
                    Step = "SetDelegatesScript",
                    UseLegacyExecution = true
                }, true, false, false);
        }
        #endregion
    }
}
