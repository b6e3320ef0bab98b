/*
 * Disposable wrapper for PowerShell-driven setup work. It lists users for a configuration, and it
 * generates parameter sets for Azure AD application creation and runs that creation in application
 * and delegated variants, plus a per-connection variant keyed by customer id. It also removes an
 * application, sets the execution policy and runs a legacy pipeline script with name/value
 * replacements.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public interface IPowerShellExecuter : IDisposable
    {
        List<UserConfiguration> GetUserListFlamingo(Configuration configuration, bool isExport = true, CancellationToken? cancellationToken = null);
        /// <summary>
        /// The Azure environment is passed as an int, defaulting to the Commercial enum value cast
        /// to int. The certificate folder and app name are optional and default to null.
        /// </summary>
        AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null, int azureEnvironment = (int)AzureEnvironment.Commercial);

        CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport,
        Configuration configuration,
        string certificateFolder = null,
        string appName = null);

        void SetExecutionPolicy();

        /// <summary>
        /// Runs a script with replacement variables given as name/value string pairs and returns
        /// the output as a single string.
        /// </summary>
        string PipelineInvokeLegacy(string script, List<NameValueStringPair> replacementVars);
        CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Configuration configuration, string redirectUris, string appName);
        AzureAppResultDelegated CreateAzureAdApplicationDelegated(Configuration configuration, string graphToken, bool isExport, string redirectUris, string appName = null);
        AzureAppResult RemoveAzureAdApplication(string appId, string appIdDelete, string tenantId, string clientSecret);
        /// <summary>
        /// The per-connection variant needs no Configuration: it is keyed by customer id,
        /// source/destination flag, Azure environment and domain.
        /// </summary>
        CreateAzureApplicationScriptForConnectionParams GenerateCreateAzureApplicationScriptForConnectionParams(Guid customerId, bool isSource, AzureEnvironment azEnvironment, string domain, string? certificateFolder = null, string? appName = null);
    }
}
