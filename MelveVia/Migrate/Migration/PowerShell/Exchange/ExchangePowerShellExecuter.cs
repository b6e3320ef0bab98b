/*
 * Runs Exchange-related PowerShell work for one domain: listing mailboxes and users, and creating
 * or removing Azure AD applications. Each of the four script-running operations builds a context
 * through PowerShellFunctions.Contexts and runs it with a new PowerShellFunctionExecutor. Each
 * turns a failed result into a PowerShellException, and logs any exception as a warning before
 * rethrowing it. User listing turns each returned PSObject into zero, one or two UserConfiguration
 * entries via ConvertToUserConfigurations. The Generate* methods build the script parameter
 * objects, filling certificate folders from the storage location manager and drawing fresh random
 * passwords. Raw pipeline calls and the execution policy go through a per-domain executor obtained
 * at construction and handed back in Dispose.
 */
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Logging;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.PowerShell;
using MelveVia.Migrate.Migration.PowerShell.Scripts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace MelveVia.Migrate.Migration.PowerShell.Exchange;

public class ExchangePowerShellExecuter : IPowerShellExecuter, IDisposable
{
    /// <summary>
    /// Supplies the default certificate folder whenever a caller passes no certificateFolder to the
    /// Generate* methods.
    /// </summary>
    private readonly IStorageLocationManager _storageLocationManager;
    #region Properties

    /// <summary>
    /// Key for the shared executor; the same value is passed back to DisposeSingleExecutor, so it
    /// has to outlive construction.
    /// </summary>
    private string _domain;
    private PowerShellExecuter _executer;

    private static readonly NLog.Logger LOGGER = MelveViaLogger.GetInstance();
    #endregion

    public ExchangePowerShellExecuter(IStorageLocationManager storageLocationManager, string domain)
    {
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _domain = domain ?? throw new ArgumentNullException(nameof(domain));
        // The executor comes from PowerShellExecutorFactory keyed by domain rather than being
        // created here, so its lifetime is governed by that factory.
        _executer = PowerShellExecutorFactory.GetSingleExecutor(domain);
    }
    #region Public methods 

    public void Dispose()
    {
        // Hands the domain back to the factory instead of disposing _executer directly; this
        // object must not use _executer after this call.
        PowerShellExecutorFactory.DisposeSingleExecutor(_domain);
    }
    public List<UserConfiguration> GetUserListFlamingo(Core.Configuration configuration, bool isExport = true, CancellationToken? cancellationToken = default)
    {
        LOGGER.Debug($"Get user list (isExport={isExport})");
        var executor = new PowerShellFunctionExecutor();

        // Cancellation is checked before the context is built, again before the script runs and
        // once after it returns, but not while the script itself is executing.
        cancellationToken?.ThrowIfCancellationRequested();

        // isExport selects the export-side admin credentials, otherwise the import-side ones.
        var context = PowerShellFunctions.Contexts.GetUserList("GetUserList",
                (isExport ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName),
                (isExport ? configuration.ExchangeWsAdminPasswordExport : configuration.ExchangeWsAdminPassword));

        try
        {
            cancellationToken?.ThrowIfCancellationRequested();

            var result = executor.Execute(context, true);
            // This exception is caught by the catch below, logged as a warning and rethrown
            // unchanged.
            if (result.Success == false)
            {
                var errorMessages = string.Join(Environment.NewLine, result.Errors);
                throw new PowerShellException("GetUserList from storage return with an error." + Environment.NewLine + errorMessages);
            }

            cancellationToken?.ThrowIfCancellationRequested();

            // A null Result means no users rather than an error, so an empty list is returned.
            if (result.Result == null)
            {
                LOGGER.Debug("No users found! Returning empty list.");
                return new List<UserConfiguration>();
            }

            LOGGER.Debug($"PowerShell returned {result.Result.Count} objects");

            // The filter is deferred, so the Count() in the next log line and the SelectMany below
            // each enumerate it.
            var users = result.Result
                .Where(u => u != null && u.TypeNames != null && u.Members != null);

            LOGGER.Debug($"After filtering: {users.Count()} valid users");

            // Each object may yield none, one or two entries (a shared mailbox plus a temporary
            // delegate user), which SelectMany flattens into one list.
            var userList = users
                .SelectMany(u => ConvertToUserConfigurations(configuration, u))
                .Where(u => u != null)
                .ToList();

            LOGGER.Debug($"Final user list contains {userList.Count} users");

            return userList;
        }
        catch (Exception ex)
        {
            // Cancellation raised inside the try also lands here, so it is logged as a warning
            // before being rethrown.
            LOGGER.Warn("Failed to call GetUserList from storage with an error." + Environment.NewLine + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Create AAD Application
    /// </summary>
    public AzureAppResult CreateAzureAdApplication(
        MelveVia.Migrate.Migration.Core.Configuration configuration,
        bool isExport, string graphToken, string? certificateFolder = null, string? appName = null, int azureEnvironment = 0)
    {
        LOGGER.Debug("Called CreateAzureAdApplication...");

        var executor = new PowerShellFunctionExecutor();

        // Prepared script parameters
        var scriptParameters = GenerateCreateAzureApplicationScriptParams(isExport, configuration, certificateFolder, appName);

        var context = PowerShellFunctions.Contexts.CreateAzureAdApplication("CreateAzApp", graphToken,
                scriptParameters.CertificateFolder, scriptParameters.CertificateName,
                scriptParameters.CertificatePassword, scriptParameters.AppName, azureEnvironment);

        try
        {
            var result = executor.Execute(context, true);

            // Any error record counts as failure even when Success is true.
            if (!result.Success || result.Errors.Any())
            {
                var errorMessages = string.Join(Environment.NewLine, result.Errors);
                throw new PowerShellException("CreateAzureAdApplication returned with an error." + Environment.NewLine + errorMessages);
            }

            // Only the last output object is read as the application id; earlier pipeline output
            // is ignored.
            var appId = result.Result?.LastOrDefault()?.ToString();
            ThrowIf.Argument.IsEmpty(appId, nameof(appId));

            // The certificate path is built here, not read from script output, so it must match
            // the folder and name passed to the script. For example,
            // "contoso.com-exchange-MelveVia" gives "<folder>/contoso.com-exchange-MelveVia.pfx".
            return new AzureAppResult()
            {
                ClientId = appId,
                CertificatePath = Path.Combine(scriptParameters.CertificateFolder, scriptParameters.CertificateName + ".pfx"),
                CertificatePassword = scriptParameters.CertificatePassword,
                ScriptResult = result.Success
            };
        }
        catch (Exception ex)
        {
            LOGGER.Warn("Failed to call CreateAzureAdApplication with an error." + Environment.NewLine + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Create AAD Application Delegated
    /// </summary>
    public AzureAppResultDelegated CreateAzureAdApplicationDelegated(
        MelveVia.Migrate.Migration.Core.Configuration configuration,
        string graphToken, bool isExport, string redirectUris, string appName = null)
    {
        LOGGER.Debug("Called CreateAzureAdApplicationDelegated...");

        var executor = new PowerShellFunctionExecutor();

        // Prepared script parameters
        var scriptParameters = GenerateCreateAzureApplicationDelegatedScriptParams(
            isExport, configuration, redirectUris, appName);

        var context = PowerShellFunctions.Contexts.CreateAzureAdApplicationDelegated("CreateAzAppDelegated",
            scriptParameters.RedirectUris, graphToken, scriptParameters.AppName);

        try
        {
            // Same failure rule as CreateAzureAdApplication: either Success false or any error
            // record throws.
            var result = executor.Execute(context, true);
            if (!result.Success || result.Errors.Any())
            {
                var errorMessages = string.Join(Environment.NewLine, result.Errors);
                throw new PowerShellException("CreateAzureAdApplicationDelegated returned with an error." + Environment.NewLine + errorMessages);
            }

            // The last output object carries both values in one string, which
            // ExtractClientIdSecret splits into id and secret.
            var appIdAndSecret = result.Result?.LastOrDefault()?.ToString();
            var (appId, clientSecret) = PowerShellScriptHelper.ExtractClientIdSecret(appIdAndSecret);


            return new AzureAppResultDelegated() { ClientId = appId, ClientSecret = clientSecret, ScriptResult = result.Success };
        }
        catch (Exception ex)
        {
            LOGGER.Warn("Failed to call CreateAzureAdApplication with an error." + Environment.NewLine + ex.Message);
            throw;
        }
    }

    public AzureAppResult RemoveAzureAdApplication(
        string appId, string appIdDelete, string tenantId, string clientSecret)
    {
        LOGGER.Debug("Called RemoveAzureAdApplication...");

        var executor = new PowerShellFunctionExecutor();

        // Prepared script parameters

        var scriptParameters = new RemoveAzureAdApplicationScriptParams()
        {
            AppId = appId,
            TenantId = tenantId,
            ClientSecret = clientSecret,
            AppIdDelete = appIdDelete
        };

        var context = PowerShellFunctions.Contexts.RemoveAzureAdApplication("RemAzApp", scriptParameters.AppId,
            scriptParameters.AppIdDelete, scriptParameters.TenantId, scriptParameters.ClientSecret);

        try
        {
            // Same failure rule as the other Azure operations: either Success false or any error
            // record throws.
            var result = executor.Execute(context, true);

            if (!result.Success || result.Errors.Any())
            {
                var errorMessages = string.Join(Environment.NewLine, result.Errors);
                throw new PowerShellException(
                    "RemoveAzureAdApplication returned with an error." + Environment.NewLine + errorMessages);
            }

            // The script's last output object is read as the id, and it must be non-empty.
            var appIdReturned = result.Result?.LastOrDefault()?.ToString();
            ThrowIf.Argument.IsEmpty(appIdReturned, nameof(appId));

            return new AzureAppResult() { ClientId = appIdReturned, ScriptResult = result.Success };
        }
        catch (Exception ex)
        {
            LOGGER.Warn("Failed to call RemoveAzureAdApplication with an error." + Environment.NewLine + ex.Message);
            throw;
        }
    }

    public CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(
        bool isExport, Core.Configuration configuration, string? certificateFolder = null, string? appName = null)
    {
        // Each call draws a new 30-character password, so the same returned instance has to feed
        // both the script and the result, as CreateAzureAdApplication does.
        return new CreateAzureApplicationScriptParams()
        {
            CertificateFolder = certificateFolder ?? _storageLocationManager.GetFilesFolder(configuration.CustomerId, configuration.ApplicationName),
            CertificateName = (isExport ? configuration.ExchangeWsDomainNameExport : configuration.ExchangeWsDomainName) + "-" +
                              (isExport ? configuration.MigrationPlatform.ToString().ToLower() : configuration.MigrationPlatformImport.ToString().ToLower()) + "-MelveVia",
            CertificatePassword = new SecurePasswordGenerator().Generate(30),
            AppName = appName,
            AzureEnvironment = isExport ? configuration.AzureEnvironmentExport : configuration.AzureEnvironment
        };
    }

    public CreateAzureApplicationScriptForConnectionParams GenerateCreateAzureApplicationScriptForConnectionParams(
        Guid customerId, bool isSource, AzureEnvironment azEnvironment, string domain,
        string? certificateFolder = null, string? appName = null)
    {
        ThrowIf.Argument.IsNull(azEnvironment, nameof(azEnvironment));

        // Unlike the Configuration-based variant, the certificate name holds no platform part:
        // domain "contoso.com" gives "contoso.com-MelveVia", stored by default under the
        // customer's "AzureConnectionTest" files folder.
        var result = new CreateAzureApplicationScriptForConnectionParams()
        {
            CertificateFolder = certificateFolder ?? _storageLocationManager.GetFilesFolder(customerId, "AzureConnectionTest"),
            CertificateName = domain + "-MelveVia",
            CertificatePassword = new SecurePasswordGenerator().Generate(30),
            AppName = appName,
            AzureEnvironment = azEnvironment
        };

        if (!StringUtil.IsValidEmail(result.AdminEmail))
        {
            throw new PowerShellException("AdminEmail no a valid email address");
        }

        return result;
    }

    public CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(
        bool isExport, Core.Configuration configuration, string redirectUris, string appName)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(redirectUris, nameof(redirectUris));

        // The whole redirectUris string is validated as one https URL.
        if (!StringUtil.IsValidHttpsUrl(redirectUris))
        {
            throw new ConfigurationException("redirectUris is not valid https url");
        }

        // AdminEmail and AdminPassword follow the export/import choice; a null appName becomes an
        // empty string.
        return new CreateAzureApplicationDelegatedScriptParams()
        {
            AdminEmail = isExport ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName,
            AdminPassword = isExport ? configuration.ExchangeWsAdminPasswordExport : configuration.ExchangeWsAdminPassword,
            RedirectUris = redirectUris,
            AppName = appName ?? string.Empty
        };
    }

    public void SetExecutionPolicy()
    {
        // With -Scope Process the policy applies only to the current PowerShell process, not to
        // machine or user settings.
        _executer.PipelineInvoke($"Set-ExecutionPolicy -ExecutionPolicy RemoteSigned -Scope Process -Force");
    }
    #endregion

    #region Public for compatibility

    public string PipelineInvokeLegacy(string script, List<NameValueStringPair> replacementVars)
    {
        // Validation happens here before the call reaches the shared domain executor.
        ThrowIf.Argument.IsNull(replacementVars, nameof(replacementVars));
        ThrowIf.Argument.IsEmpty(script, nameof(script));

        return _executer.PipelineInvokeLegacy(script, replacementVars);
    }

    #endregion
    #region Private methods

    /// <summary>
    /// Only the isFlamingo path is supported; false throws before anything is run.
    /// </summary>
    private ICollection<PSObject> PipelineInvoke(string script, string domain, bool isFlamingo)
    {
        LOGGER.Debug($"PipelineInvoke for user list (isFlamingo={isFlamingo})");
        if (!isFlamingo)
        {
            throw new PowerShellException("Only flamingo is supported for retrieving users at this time.");
        }

        ICollection<PSObject> results;
        List<ErrorRecord> errors;
        // string.Format puts the domain in the script's {0} placeholder, so any literal braces in
        // the script must be doubled; script "X {0}" with domain "contoso.com" runs "X
        // contoso.com".
        results = _executer.RunspaceInvoke(string.Format(script, domain), out errors);

        // An empty result set is treated like an error, so at least one object is required.
        if (errors.Count > 0 || results.Count == 0)
        {
            throw new PowerShellException($"Powershell GetUserList returned error: {ErrorString(errors)}");
        }

        LOGGER.Debug($"PipelineInvoke returned {results.Count} objects");
        return results;
    }

    /// <summary>
    /// Returns null for anything that should not become a user, including any exception thrown
    /// while reading members.
    /// </summary>
    private UserConfiguration? ConvertToUserConfiguration(Core.Configuration configuration, PSObject psObject)
    {
        try
        {
            if (psObject == null || psObject.Members == null)
            {
                return null;
            }

            // Extract type information
            var objectType = (string?)psObject.Members["objectType"]?.Value;
            bool forceFilter = false;

            // "UserMailbox" sets forceFilter; "Mailbox" and "User" continue without it; any other
            // value, including null, is rejected just below.
            var typeCheck = objectType switch
            {
                "UserMailbox" => true,
                var t when t == "Mailbox" || t == "User" => false,
                _ => false
            };

            if (typeCheck)
            {
                forceFilter = true;
            }
            else if (objectType != "Mailbox" && objectType != "User")
            {
                return null;
            }

            // Skip shared mailboxes for certain platforms
            if (!forceFilter && !PlatformHelper.IsResourceMigrationAllowed(configuration.MigrationPlatformImport))
            {
                return null;
            }

            // Extract alias
            var alias = (string?)psObject.Members["alias"]?.Value;
            var printName = (string?)psObject.Members["primarySMTPAddress"]?.Value;
            LOGGER.Trace($"Object returned from script : {alias}");
            // Objects without a primarySMTPAddress are logged and skipped, since it is the key for
            // ExportName and ObjectRef.
            if (string.IsNullOrEmpty(printName))
            {
                LOGGER.Warn($"primarySMTPAddress is missing for alias: {alias}, skipping");
                return null;
            }

            // Extract email addresses
            var smtpAlias = printName.Substring(0, printName.IndexOf("@", StringComparison.Ordinal));
            var displayName = (string?)psObject.Members["displayName"]?.Value;
            var givenName = (string?)psObject.Members["givenName"]?.Value;

            // Create user configuration
            return new UserConfiguration(configuration)
            {
                ExportName = printName,
                ImportName = smtpAlias,
                GivenName = string.IsNullOrEmpty(displayName) ? smtpAlias : displayName,
                FamilyName = string.IsNullOrEmpty(givenName) ? smtpAlias : givenName,
                ObjectType = forceFilter ? UserType.UserMailbox : UserType.Mailbox,
                ExportObjectType = forceFilter ? UserType.UserMailbox : UserType.Mailbox,
                ProcessMail = true,
                ProcessCalendar = true,
                ProcessContacts = true,
                ProcessDocuments = true,
                ProcessUser = true,
                Password = PasswordGenerator.Generate(10),
                ObjectRef = printName
            };
        }
        catch (Exception ex)
        {
            LOGGER.Error(ex, "Error converting PowerShell object to UserConfiguration");
            return null;
        }
    }

    /// <summary>
    /// Dispatches on the first entry of TypeNames; unknown types are logged and produce an empty
    /// list rather than an error.
    /// </summary>
    private IList<UserConfiguration> ConvertToUserConfigurations(Core.Configuration configuration, PSObject psObject)
    {
        // Check the primary type
        var primaryType = psObject.TypeNames.FirstOrDefault();

        switch (primaryType)
        {
            case "System.Management.Automation.PSCustomObject":
                // Simple user or complex object
                var user = ConvertToUserConfiguration(configuration, psObject);
                return user != null ? new List<UserConfiguration> { user } : new List<UserConfiguration>();

            case "System.Object[]":
            case "System.Object*":
                // Array of users
                return ProcessUserArray(configuration, psObject);

            default:
                LOGGER.Warn($"Unknown PowerShell object type: {primaryType}");
                return new List<UserConfiguration>();
        }
    }


    /// <summary>
    /// Builds one shared-mailbox entry from the object's own userPrincipalName, SampleMailboxUpn
    /// and displayName members, plus a temporary delegate user when SampleMailboxUpn is set.
    /// </summary>
    private IList<UserConfiguration> ProcessUserArray(Core.Configuration configuration, PSObject psObject)
    {
        var users = new List<UserConfiguration>();

        // When IsExchangeWsImport() is true, the main entry is imported as SharedMailbox and the
        // temporary entry as User; otherwise both are imported as UserMailbox.
        var isExchangeWsImport = configuration.IsExchangeWsImport();

        var primarySmtpAddress = (string?)psObject.Members["userPrincipalName"]?.Value;
        LOGGER.Trace($"Object returned from script : {primarySmtpAddress}");


        var delegateEmail = (string?)psObject.Members["SampleMailboxUpn"]?.Value;
        var displayName = (string?)psObject.Members["displayName"]?.Value;

        var userConfig = new UserConfiguration(configuration)
        {
            ObjectType = isExchangeWsImport ? UserType.SharedMailbox : UserType.UserMailbox,
            ExportObjectType = UserType.SharedMailbox,
            ExportName = primarySmtpAddress,
            ImportName = primarySmtpAddress,
            GivenName = displayName,
            ProcessMail = true,
            ProcessCalendar = true,
            ProcessContacts = false,
            ProcessDocuments = false,
            ProcessNotes = false,
            ProcessSites = false,
            ProcessTasks = false,
            ProcessUser = true,
            Password = PasswordGenerator.Generate(10),
            ObjectRef = primarySmtpAddress
        };

        // A blank displayName falls back to the import name, which here is the userPrincipalName.
        if (string.IsNullOrEmpty(userConfig.GivenName))
        {
            userConfig.GivenName = userConfig.ImportName;
        }

        // FamilyName is not set in the initializer, so it takes ImportName unless the
        // UserConfiguration constructor already filled it.
        if (string.IsNullOrEmpty(userConfig.FamilyName))
        {
            userConfig.FamilyName = userConfig.ImportName;
        }

        users.Add(userConfig);

        // if SampleMailboxUpn exists add tmp user
        if (!string.IsNullOrEmpty(delegateEmail))
        {
            var userConfigTmp = new UserConfiguration(configuration)
            {
                ObjectType = isExchangeWsImport ? UserType.User : UserType.UserMailbox,
                ExportObjectType = UserType.User,
                ExportName = delegateEmail,
                ImportName = "TmpDelegateUser" + primarySmtpAddress,
                GivenName = "TmpDelegateUser",
                FamilyName = displayName,
                ProcessMail = false,
                ProcessCalendar = false,
                ProcessContacts = false,
                ProcessDocuments = true,
                ProcessNotes = false,
                ProcessSites = false,
                ProcessTasks = false,
                ProcessUser = true,
                Password = PasswordGenerator.Generate(10),
                ObjectRef = delegateEmail
            };

            users.Add(userConfigTmp);
        }

        return users;
    }

    /// <summary>
    /// Joins the records' string forms with ", ": two records give "a, b", and an empty list gives
    /// an empty string.
    /// </summary>
    private static string ErrorString(IList<ErrorRecord> errors)
    {
        var result = new StringBuilder();
        string separator = string.Empty;
        foreach (ErrorRecord record in errors)
        {
            result.Append(separator);
            result.Append(record);
            separator = ", ";
        }

        return result.ToString();
    }
    #endregion
}
