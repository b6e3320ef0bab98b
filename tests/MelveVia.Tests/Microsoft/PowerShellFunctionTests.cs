using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.PowerShell;
using Xunit;

namespace MelveVia.Tests.Microsoft
{
    // The tools service runs the tenant set-up steps (app registration, user creation,
    // co-existence) as PowerShell functions: modules and scripts are loaded first, then the
    // function is called with the step's parameters and its output is read back.
    public class PowerShellFunctionTests
    {
        /// <summary>
        /// One executor serves every test. Each test defines its own function name, so no two tests
        /// share one.
        /// </summary>
        private static readonly PowerShellFunctionExecutor Executor = new PowerShellFunctionExecutor();

        [Fact]
        public void A_function_from_a_loaded_script_runs_with_the_given_parameters()
        {
            // Parameters are bound by name, in the manner of splatting a hashtable.
            var result = Executor.Execute(new PowerShellFunctionContext
            {
                Step = "test",
                LoadScripts = new List<ScriptReference> { new ScriptReference { Type = ScriptType.Inline, Script = "function Join-Name { param($Given, $Family) \"$Given $Family\" }" } },
                Function = "Join-Name",
                Parameters = new Dictionary<string, object> { ["Given"] = "Ada", ["Family"] = "Lovelace" },
            });

            Assert.True(result.Success);
            // Result holds the pipeline output. The function's value is the last object, read
            // through BaseObject.
            Assert.Equal("Ada Lovelace", result.Result.Last().BaseObject);
        }

        [Fact]
        public void A_function_from_a_loaded_module_runs()
        {
            // A module function is callable only if the module exports it. 21 is bound to an [int]
            // parameter, so the result is the int 42.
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
            // An error the function writes with WriteError does not fail the step: Success stays
            // true and the text lands in Errors.
            var written = Executor.Execute(new PowerShellFunctionContext
            {
                Step = "test",
                LoadScripts = new List<ScriptReference> { new ScriptReference { Type = ScriptType.Inline, Script = "function Test-Fail { [CmdletBinding()] param() $PSCmdlet.WriteError([System.Management.Automation.ErrorRecord]::new([System.Exception]::new('no tenant'), 'NoTenant', 'NotSpecified', $null)) }" } },
                Function = "Test-Fail",
            });
            // Calling a function that was never loaded fails the step.
            var missing = Executor.Execute(new PowerShellFunctionContext { Step = "test", Function = "Test-NotDefined" });

            Assert.True(written.Success);
            Assert.Contains(written.Errors, e => e.Contains("no tenant"));
            Assert.False(missing.Success);
            Assert.NotEmpty(missing.Errors);
        }

        [Fact]
        public void No_function_means_nothing_to_run()
        {
            // With no Function set, nothing runs: the step succeeds with an empty Result.
            var result = Executor.Execute(new PowerShellFunctionContext { Step = "test" });

            Assert.True(result.Success);
            Assert.Empty(result.Result);
        }
    }
}
