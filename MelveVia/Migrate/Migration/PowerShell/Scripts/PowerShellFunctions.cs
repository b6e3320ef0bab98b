/*
 * Builds ready-to-run PowerShellFunctionContext objects for the migration's PowerShell tasks. Each
 * builder in Contexts pairs one or more embedded scripts from Scripts with a function name from
 * FunctionNames, and fills Parameters under PowerShellConstants keys. Scripts turns short file
 * names into full embedded-resource names rooted at this class's namespace. The contexts are plain
 * data that an IPowerShellFunctionExecutor is expected to load and run. Script load order matters
 * where an Init script is listed first, because it is placed ahead of the script that defines the
 * called function.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.PowerShell.Scripts;

/// <summary>
/// Groups three static holders: context builders, embedded script references and function-name
/// constants.
/// </summary>
public static class PowerShellFunctions
{
	/// <summary>
	/// Each builder returns a new context on every call, so callers may change the result without
	/// affecting other calls.
	/// </summary>
	public static class Contexts
	{
		public static PowerShellFunctionContext InitConnection(string step, string uri, string email, string password)
		{
			// Only this builder sets ThrowExceptions to false, and it is the only one that takes
			// the Uri from the caller instead of using O365Connector.DefaultOfficeUri.
			return new PowerShellFunctionContext()
			{
				LoadScripts = new[] {Scripts.Init},
				Function = PowerShellFunctions.FunctionNames.InitConnection,
				Parameters = new Dictionary<string, object>
				{
					{PowerShellConstants.Uri, uri},
					{PowerShellConstants.AdminEmail, email},
					{PowerShellConstants.AdminPassword, password}
				},
				Step = step,
				ThrowExceptions = false,
				SetExecutionPolicyUnrestricted = true
			};
		}
	    public static PowerShellFunctionContext GetUserList(string step, string email, string password)
	    {
	        // Loads InitOnPremise before GetUserList, but the Uri is still fixed to
	        // O365Connector.DefaultOfficeUri and is not taken from the caller.
	        return new PowerShellFunctionContext()
	        {
	            LoadScripts = new[] {Scripts.InitOnPremise, Scripts.GetUserList},
	            Function = PowerShellFunctions.FunctionNames.GetUserList,
	            Parameters = new Dictionary<string, object>
	            {
	                { PowerShellConstants.Uri, O365Connector.DefaultOfficeUri},
	                { PowerShellConstants.AdminEmail, email },
	                { PowerShellConstants.AdminPassword, password }
	            },
	            Step = step,
				ThrowExceptions = true,
				SetExecutionPolicyUnrestricted = true
	        };
	    }

		/// <summary>
		/// The two modules are loaded before the script so that the script can use their commands.
		/// Function is the constant's value, so the script function
		/// invoked is "CreateAppRegistrationInternal".
		/// </summary>
		public static PowerShellFunctionContext CreateAzureAdApplication(string step, string token, string certificateFolder, string certificateName, string certificatePassword, string appName, int azureEnvironment)
		{
			// certificatePassword goes under the CertificatePassword key ("certificatePassword"),
			// not CertPassword. azureEnvironment is stored as a boxed int rather than a string.
			return new PowerShellFunctionContext
			{
				LoadModules = [Scripts.MelveViaCommon, Scripts.MelveViaCertificate],
				LoadScripts = new[] {Scripts.CreateAzureAdApplication},
				Function = PowerShellFunctions.FunctionNames.CreateAppRegistration,
				Parameters = new Dictionary<string, object>
				{
					{ PowerShellConstants.AccessToken, token },
					{ PowerShellConstants.CertificateFolder, certificateFolder },
					{ PowerShellConstants.CertificateName, certificateName },
					{ PowerShellConstants.CertificatePassword, certificatePassword },
					{ PowerShellConstants.AppName, appName },
					{ PowerShellConstants.AzureEnvironment, azureEnvironment }
				},
				Step = step,
				ThrowExceptions = true,
				SetExecutionPolicyUnrestricted = true
			};
		}

		public static PowerShellFunctionContext CreateAzureAdApplicationDelegated(string step, string redirectUris, string graphToken, string appName = null, int azureEnvironment = 0)
		{
			// Checking the token first means an empty token is reported before the redirect URI is
			// validated.
			ThrowIf.Argument.IsEmpty(graphToken, nameof(graphToken));
			
			// The whole redirectUris string is validated as a single HTTPS URL. A failure throws
			// ConfigurationException, and no context is built.
			if (!StringUtil.IsValidHttpsUrl(redirectUris))
			{
				throw new ConfigurationException("Redirect URI is not a valid HTTPS url after sanitizing");
			}
			
			// A null appName is sent as an empty string. azureEnvironment defaults to 0 when the
			// caller omits it.
			return new PowerShellFunctionContext
			{
				LoadScripts = new[] {Scripts.CreateAzureAdDelegatedApplication},
				Function = PowerShellFunctions.FunctionNames.CreateAppDelegatedRegistration,
				Parameters = new Dictionary<string, object>
				{
					{ PowerShellConstants.AccessToken, graphToken },
					{ PowerShellConstants.RedirectUris, redirectUris },
					{ PowerShellConstants.AppName, appName ?? string.Empty },
					{ PowerShellConstants.AzureEnvironment, azureEnvironment }
				},
				Step = step,
				ThrowExceptions = true,
				SetExecutionPolicyUnrestricted = true
			};
		}

		public static PowerShellFunctionContext RemoveAzureAdApplication(string step, string appId, string appIdDelete, string tenantId, string clientSecret)
		{
			// The secret is passed under the generic Password key ("password"), and appIdDelete
			// under ObjectId ("objectId"). appId and tenantId keep their own keys.
			return new PowerShellFunctionContext
			{
				LoadScripts = new[] {Scripts.RemoveAzureAdApplication},
				Function = PowerShellFunctions.FunctionNames.RemoveAzureAdApplication,
				Parameters = new Dictionary<string, object>
				{
					{ PowerShellConstants.AppId, appId },
					{ PowerShellConstants.TenantId, tenantId },
					{ PowerShellConstants.Password, clientSecret },
					{ PowerShellConstants.ObjectId, appIdDelete }
				},
				Step = step,
				ThrowExceptions = true,
				SetExecutionPolicyUnrestricted = true
			};
		}

	    public static PowerShellFunctionContext CreateUser(string step, string adminEmail, string adminPassword, string adminDomain, string userImportName, string userGivenName, string userFamilyName, string userPassword, string userType)
	    {
	        // Function uses nameof(FunctionNames.CreateUser), which yields "CreateUser", the same
	        // text as that constant's value. Init is loaded before CreateUser.ps1.
	        return new PowerShellFunctionContext()
	        {
	            LoadScripts = new[] {  Scripts.Init, Scripts.CreateUser },
	            Function = nameof(FunctionNames.CreateUser),
	            Parameters = new Dictionary<string, object>
	            {
					{ PowerShellConstants.Uri, O365Connector.DefaultOfficeUri},
	                { PowerShellConstants.AdminEmail, adminEmail },
                    { PowerShellConstants.AdminPassword, adminPassword },
	                { PowerShellConstants.AdminDomain, adminDomain },
	                { PowerShellConstants.UserImportName, userImportName },
	                { PowerShellConstants.UserGivenName, userGivenName },
	                { PowerShellConstants.UserFamilyName, userFamilyName },
	                { PowerShellConstants.UserPassword, userPassword },
	                { PowerShellConstants.UserType, userType }
	            },
	            Step = step,
				ThrowExceptions = true,
				SetExecutionPolicyUnrestricted = true
	        };
	    }

	    public static PowerShellFunctionContext CoExistenceGetRelationships(
            string step, 
            string certificateString, 
            string appId, 
            string organization, 
            string certificatePassword)
	    {
	        // Uses index initializers, so a repeated key would overwrite the earlier value instead
	        // of throwing as Add does. A null certificatePassword becomes an empty string, while
	        // the other values, null included, are passed as given.
	        return new PowerShellFunctionContext
	        {
	            LoadScripts = [Scripts.Init, Scripts.CoExistenceGetRelationships],
	            Function = FunctionNames.CoExistenceGetRelationships,
	            Parameters = new Dictionary<string, object>
	            {
	                [PowerShellConstants.CertificateBase64String] = certificateString,
	                [PowerShellConstants.AppId] = appId,
	                [PowerShellConstants.Organization] = organization,
	                [PowerShellConstants.CertificatePassword] = certificatePassword ?? string.Empty,
	            },
	            Step = step,
	            ThrowExceptions = true,
	            SetExecutionPolicyUnrestricted = true
	        };
	    }
	    
	    public static PowerShellFunctionContext CoExistenceCreateRelationship(
	        string step, 
	        string certificateString, 
	        string appId, 
	        string organization, 
	        string certificatePassword, 
	        string domain,
	        string name)
	    {
	        // Same certificate and app parameters as CoExistenceGetRelationships, plus domain and
	        // name for the relationship being created.
	        return new PowerShellFunctionContext
	        {
	            LoadScripts = [Scripts.Init, Scripts.CoExistenceCreateRelationship],
	            Function = FunctionNames.CoExistenceCreateRelationship,
	            Parameters = new Dictionary<string, object>
	            {
	                [PowerShellConstants.CertificateBase64String] = certificateString,
	                [PowerShellConstants.AppId] = appId,
	                [PowerShellConstants.Organization] = organization,
	                [PowerShellConstants.CertificatePassword] = certificatePassword ?? string.Empty,
	                [PowerShellConstants.Domain] = domain,
	                [PowerShellConstants.Name] = name,
	            },
	            Step = step,
	            ThrowExceptions = true,
	            SetExecutionPolicyUnrestricted = true
	        };
	    }
	    
	    public static PowerShellFunctionContext CoExistenceGetMailContacts(
	        string step, 
	        string certificateString, 
	        string appId, 
	        string organization, 
	        string certificatePassword)
	    {
	        // Takes the same four parameters and null handling as CoExistenceGetRelationships.
	        return new PowerShellFunctionContext
	        {
	            LoadScripts = [Scripts.Init, Scripts.CoExistenceGetMailContacts],
	            Function = FunctionNames.CoExistenceGetMailContacts,
	            Parameters = new Dictionary<string, object>
	            {
	                [PowerShellConstants.CertificateBase64String] = certificateString,
	                [PowerShellConstants.AppId] = appId,
	                [PowerShellConstants.Organization] = organization,
	                [PowerShellConstants.CertificatePassword] = certificatePassword ?? string.Empty,
	            },
	            Step = step,
	            ThrowExceptions = true,
	            SetExecutionPolicyUnrestricted = true
	        };
	    }


		public static PowerShellFunctionContext WinRmUpgrade(string installerUrl, IEnumerable<string> ipAddresses,
			string admin, string password, string connectionString)
		{
			return new PowerShellFunctionContext
			{
				LoadScripts = new[] { Scripts.WinRmUpgrade },
				Function = PowerShellFunctions.FunctionNames.WinRMUpgrade,
				Parameters = new Dictionary<string, object>
				{
					{ PowerShellConstants.IpAddresses, string.Join(",", ipAddresses) },
					{ PowerShellConstants.InstallerUrl, installerUrl },
					{ PowerShellConstants.Admin, admin },
					{ PowerShellConstants.Password, password },
					{ PowerShellConstants.ConnectionString, connectionString }
				},
				Step = "Update WinRM",
				ThrowExceptions = true,
				SetExecutionPolicyUnrestricted = true
			};
		}
	}

	/// <summary>
	/// These fields are created once, during static initialization of this class, and are shared by
	/// every context that references them.
	/// </summary>
	public static class Scripts
	{
		/// <summary>
		/// Init and InitOnPremise include a "PowerShellScripts." prefix, so their resource names
		/// gain that extra segment, ending in ".ResourceScripts.PowerShellScripts.Init.ps1".
		/// </summary>
		public static ScriptReference Init = Create("PowerShellScripts.Init.ps1");
		public static ScriptReference ApplicationImpersonation = Create("ApplicationImpersonation.ps1");
		public static ScriptReference InitOnPremise = Create("PowerShellScripts.InitOnPremise.ps1");
		public static ScriptReference GetUserList = Create("GetUserList.ps1");
		public static ScriptReference CreateUser = Create("CreateUser.ps1");
		public static ScriptReference CreateAzureAdApplication = Create("CreateAppRegistration.ps1");
		/// <summary>
		/// Both .psm1 files are module files, which CreateAzureAdApplication loads through
		/// LoadModules rather than LoadScripts.
		/// </summary>
		public static ScriptReference MelveViaCertificate = Create("MelveVia.Certificate.psm1");
		public static ScriptReference MelveViaCommon = Create("MelveVia.Common.psm1");
		public static ScriptReference CreateAzureAdDelegatedApplication = Create("CreateAppDelegatedRegistration.ps1");
		public static ScriptReference CoExistenceGetRelationships = Create("CoExistenceGetRelationships.ps1");
		public static ScriptReference CoExistenceCreateRelationship = Create("CoExistenceCreateRelationship.ps1");
		public static ScriptReference CoExistenceGetMailContacts = Create("CoExistenceGetMailContacts.ps1");
		public static ScriptReference WinRmUpgrade = Create("WinRMUpgrade.ps1");
		public static ScriptReference RemoveAzureAdApplication = Create("RemoveAzureAdApplication.ps1");

		/// <summary>
		/// Builds the resource name as namespace + ".ResourceScripts." + file name. For example,
		/// "GetUserList.ps1" becomes
		/// "MelveVia.Migrate.Migration.PowerShell.Scripts.ResourceScripts.GetUserList.ps1". Moving
		/// this class to another namespace therefore changes every resource name.
		/// </summary>
		private static ScriptReference Create(string script)
		{
			return new ScriptReference
			{
				Type = MelveVia.Grpc.Common.Models.Enums.ScriptType.Embedded,
				Script = typeof(PowerShellFunctions).Namespace + ".ResourceScripts." + script
			};
		}
	}

	/// <summary>
	/// Each value is the name of a function defined in the matching loaded script. Some use the
	/// Verb-Noun form and some don't, so the text must match the script exactly.
	/// </summary>
	public static class FunctionNames
    {
        public const string InitConnection = "Init-Connection";
        public const string GetUserList = "Get-UserList";
		public const string CreateAppRegistration = "CreateAppRegistrationInternal";
		public const string CreateAppDelegatedRegistration = "CreateAppDelegatedRegistration";
        public const string CreateUser = "CreateUser";
        /// <summary>
        /// The constant names and the function text differ in word order, such as
        /// "Get-CoExistenceRelationships" and "Create-CoExistenceRelationship".
        /// </summary>
        public const string CoExistenceGetRelationships = "Get-CoExistenceRelationships";
        public const string CoExistenceCreateRelationship = "Create-CoExistenceRelationship";
        public const string CoExistenceGetMailContacts = "Get-MailContacts";
        public const string WinRMUpgrade = "WinRMUpgrade";
        public const string RemoveAzureAdApplication = "RemoveAzureAdApplication";
    }
}
