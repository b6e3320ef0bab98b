/*
 * Tests PowerShellFunctionExecutor, which takes a PowerShellFunctionContext, loads inline modules
 * and scripts, calls the named function with a parameter dictionary, and reports success, output
 * objects and error text. It also checks the certificate names that ExchangeManagementService
 * builds for each tenant's app, and how PipelineExecutor passes a command's output to Out-Default
 * in a real runspace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.PowerShell.Exchange;
using MelveVia.Migrate.Migration.PowerShell;
using Xunit;
using StorageLocationManager = MelveVia.Migrate.Migration.Core.StorageLocationManager.StorageLocationManager;

namespace MelveVia.Tests.Microsoft
{
    // The tools service runs the tenant set-up steps (app registration, user creation,
    // co-existence) as PowerShell functions: modules and scripts are loaded first, then the
    // function is called with the step's parameters and its output is read back.
    public class PowerShellFunctionTests
    {
        /// <summary>
        /// One instance is shared by every test in the class; each test passes everything it needs
        /// in its own context object.
        /// </summary>
        private static readonly PowerShellFunctionExecutor Executor = new PowerShellFunctionExecutor();

        [Fact]
        public void A_function_from_a_loaded_script_runs_with_the_given_parameters()
        {
            // Parameters are bound by name from the dictionary keys, and the function's string is
            // read from the BaseObject of the last output object.
            var result = Executor.Execute(new PowerShellFunctionContext
            {
                Step = "test",
                LoadScripts = new List<ScriptReference> { new ScriptReference { Type = ScriptType.Inline, Script = "function Join-Name { param($Given, $Family) \"$Given $Family\" }" } },
                Function = "Join-Name",
                Parameters = new Dictionary<string, object> { ["Given"] = "Ada", ["Family"] = "Lovelace" },
            });

            Assert.True(result.Success);
            Assert.Equal("Ada Lovelace", result.Result.Last().BaseObject);
        }

        [Fact]
        public void A_function_from_a_loaded_module_runs()
        {
            // A module has to export the function with Export-ModuleMember for it to be callable
            // after loading. The int parameter binds 21, and BaseObject gives back the boxed int
            // 42.
            var result = Executor.Execute(new PowerShellFunctionContext
            {
                Step = "test",
                LoadModules = new List<ScriptReference> { new ScriptReference { Type = ScriptType.Inline, Script = "function Get-Double { param([int]$Value) $Value * 2 }\nExport-ModuleMember -Function Get-Double" } },
                Function = "Get-Double",
                Parameters = new Dictionary<string, object> { ["Value"] = 21 },
            });

            Assert.True(result.Success);
            Assert.Equal(42, result.Result.Last().BaseObject);
        }

        [Fact]
        public void Errors_the_function_writes_are_read_back_and_a_missing_function_fails_the_step()
        {
            // WriteError records a non-terminating error, so the step still reports Success while
            // the error text appears in Errors.
            var written = Executor.Execute(new PowerShellFunctionContext
            {
                Step = "test",
                LoadScripts = new List<ScriptReference> { new ScriptReference { Type = ScriptType.Inline, Script = "function Test-Fail { [CmdletBinding()] param() $PSCmdlet.WriteError([System.Management.Automation.ErrorRecord]::new([System.Exception]::new('no tenant'), 'NoTenant', 'NotSpecified', $null)) }" } },
                Function = "Test-Fail",
            });
            // Calling a function that was never defined fails the step itself, with Success false
            // and at least one error text. This differs from an error written by a function that
            // exists.
            var missing = Executor.Execute(new PowerShellFunctionContext { Step = "test", Function = "Test-NotDefined" });

            Assert.True(written.Success);
            Assert.Contains(written.Errors, e => e.Contains("no tenant"));
            Assert.False(missing.Success);
            Assert.NotEmpty(missing.Errors);
        }

        [Fact]
        public void No_function_means_nothing_to_run()
        {
            // With no Function set, Execute succeeds and returns an empty Result instead of
            // failing.
            var result = Executor.Execute(new PowerShellFunctionContext { Step = "test" });

            Assert.True(result.Success);
            Assert.Empty(result.Result);
        }

        // The source and the destination tenant each get an app with a certificate named after
        // that side's domain and platform, so the two certificate files don't overwrite each other.
        [Fact]
        public void The_source_and_destination_apps_get_certificates_named_after_their_own_side()
        {
            // ExchangeWsDomainNameExport supplies the source side's domain and
            // ExchangeWsDomainName the destination side's; each side also takes its own platform
            // setting.
            var configuration = new Configuration(false)
            {
                MigrationPlatform = MigrationPlatformExport.Office365,
                MigrationPlatformImport = MigrationPlatformImport.ExchangeOnlineArchive,
                ExchangeWsDomainNameExport = "fabrikam.com",
                ExchangeWsDomainName = "contoso.com",
            };
            // The service is built on the destination domain, yet the source parameters still take
            // the export domain from the configuration.
            using var service = new ExchangeManagementService("contoso.com", new ExchangePowerShellExecuterFactory(new StorageLocationManager()));

            var source = service.GenerateCreateAzureApplicationScriptParams(true, configuration, Path.GetTempPath());
            var destination = service.GenerateCreateAzureApplicationScriptParams(false, configuration, Path.GetTempPath());

            // Only the domain prefix is checked for the source. The destination name is the
            // domain, the lowercase import platform and a fixed suffix, joined by hyphens.
            Assert.StartsWith("fabrikam.com-", source.CertificateName);
            Assert.Equal("contoso.com-exchangeonlinearchive-MelveVia", destination.CertificateName);
        }

        /// <summary>
        /// Runs the executor's marshalled calls on the calling thread. InvokeRequired is false, and
        /// BeginInvoke runs the delegate at once and returns a completed Task&lt;object&gt;, which
        /// EndInvoke unwraps.
        /// </summary>
        private sealed class SameThreadInvoker : ISynchronizeInvoke
        {
            public bool InvokeRequired => false;
            public IAsyncResult BeginInvoke(Delegate method, object[] args) => Task.FromResult(method.DynamicInvoke(args));
            public object EndInvoke(IAsyncResult result) => ((Task<object>)result).Result;
            public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
        }

        // A command that does not end in Out-Default gets it appended; its items reach it as
        // pipeline input, not as a binding error each.
        [Fact]
        public void A_command_run_by_the_pipeline_executor_hands_its_items_to_the_default_outputter()
        {
            // CreateDefault2 provides a session with the built-in commands, Out-Default among
            // them, that the executor's pipeline relies on.
            using var runspace = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault2());
            runspace.Open();
            var errors = new List<object>();
            using var ended = new ManualResetEventSlim();
            // Both handlers are attached before Start, so no error or end event can fire before
            // anyone is listening.
            var executor = new PipelineExecutor(runspace, new SameThreadInvoker(), "'a', 'b'");
            executor.OnErrorReady += (_, data) => errors.AddRange(data);
            executor.OnDataEnd += _ => ended.Set();

            executor.Start();

            // OnDataEnd signals completion. The 30-second wait fails the test rather than hanging
            // if the pipeline never ends, and no error data may have arrived by then.
            Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
            Assert.Empty(errors);
        }
    }
}
