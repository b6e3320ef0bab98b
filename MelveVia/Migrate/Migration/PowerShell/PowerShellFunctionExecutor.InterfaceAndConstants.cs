/*
 * Declares the contract for running a PowerShell function described by a
 * PowerShellFunctionContext, plus string constants that go with it. Most constants are
 * parameter-name keys. The context builders in PowerShellFunctions use them as dictionary keys
 * when filling a context's Parameters, so each value must match the parameter name the loaded
 * script expects. The rest are an execution-policy command text and a fixed message text.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using MelveVia.Grpc.Common.Models;
using NLog;
using ErrorCategory = System.Management.Automation.ErrorCategory;

namespace MelveVia.Migrate.Migration.PowerShell
{
    /// <summary>
    /// Both overloads take a prepared context and return a PowerShellFunctionResult. useLocking
    /// defaults to true, so a caller must pass false explicitly to opt out.
    /// </summary>
    public interface IPowerShellFunctionExecutor
    {
        PowerShellFunctionResult Execute(PowerShellFunctionContext context, bool useLocking = true);
        /// <summary>
        /// Differs from the first overload only by also taking an Assembly as embeddedScriptSource.
        /// The context builders mark every script they reference as Embedded.
        /// </summary>
        PowerShellFunctionResult Execute(PowerShellFunctionContext context, System.Reflection.Assembly embeddedScriptSource, bool useLocking = true);
    }

    public static class PowerShellConstants
    {
        /// <summary>
        /// Bypass at Process scope changes the policy only for the current PowerShell process and
        /// leaves the machine and user settings untouched.
        /// </summary>
        public const string SetExecutionPolicy = "Set-ExecutionPolicy Bypass -Scope process";

        public const string AppId = "appId";
        public const string CertificateBase64String = "certificateBase64String";
        public const string CertificatePassword = "certificatePassword";
        public const string UserGivenName = "userGivenName";
        public const string UserFamilyName = "userFamilyName";
        public const string UserType = "userType";
        public const string UserPassword = "userPassword";
        /// <summary>
        /// AdminEmail, AdminPassword and Uri start with a capital letter, unlike most keys, and the
        /// values are used exactly as written.
        /// </summary>
        public const string AdminEmail = "AdminEmail";
        public const string AdminPassword = "AdminPassword";
        public const string AdminDomain = "adminDomain";
        public const string UserImportName = "userImportName";
        public const string Organization = "organization";
        public const string Uri = "Uri";
        public const string Username = "username";
        public const string Password = "password";
        public const string CertificateFolder = "certificateFolder";
        /// <summary>
        /// The key text is "token", and CertPassword and CertificatePassword are two distinct keys,
        /// so pick the one the target script declares.
        /// </summary>
        public const string AccessToken = "token";
        public const string CertificateName = "certificateName";
        public const string CertPassword = "certPassword";
        public const string AppName = "appName";
        public const string RedirectUris = "redirectUris";
        public const string AzureEnvironment = "azureEnvironment";
        public const string TenantId = "tenantId";
        public const string Domain = "domain";
        public const string Name = "name";
        public const string IpAddresses = "ipAddresses";
        public const string InstallerUrl = "installerUrl";
        public const string Admin = "admin";
        public const string ConnectionString = "connectionString";
        public const string UserExportName = "userExportName";
        public const string O365SubscriptionSku = "o365SubscriptionSku";
        public const string O365Location = "o365Location";
        public const string PsUrl = "psUrl";
        public const string AdminHostName = "adminHostName";
        public const string ObjectId = "objectId";
        public const string ValidateSSLCertificates = "validateSSLCertificates";
        public const string AdminSharepointUrl = "adminSharepointUrl";

        public const string ExchangeConnectionEstablishedMessage = "exchange powershell session established";
    }
}
