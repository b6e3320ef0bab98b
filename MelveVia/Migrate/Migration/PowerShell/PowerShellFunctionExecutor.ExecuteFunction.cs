using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.PowerShell.Scripts;

namespace MelveVia.Migrate.Migration.PowerShell
{
    public partial class PowerShellFunctionExecutor
    {
        /// <summary>
        /// Runs one function in a runspace of its own: the execution policy first when asked, then
        /// the modules (written to a temporary folder and imported with "using module"), then the
        /// scripts, then the function with the context's parameters. Success says the call ran to
        /// its end; the error records it wrote are in Errors. An exception is thrown on when the
        /// context asks for it, else it fails the result.
        /// </summary>
        PowerShellFunctionResult ExecuteFunction(PowerShellFunctionContext context, Assembly asm)
        {
            var result = new PowerShellFunctionResult();
            var moduleFolder = Path.Combine(Path.GetTempPath(), "ps-" + Guid.NewGuid().ToString("N"));
            Log.Debug("Step {0}: running {1}", context.Step, context.Function);

            // The core session (language, core commands and providers; other modules load when
            // first used): the default one needs the console host's snap-in, which System.Management.Automation
            // alone does not carry.
            using (var runspace = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault2()))
            using (var ps = System.Management.Automation.PowerShell.Create())
            {
                try
                {
                    runspace.Open();
                    ps.Runspace = runspace;
                    if (context.Verbose) runspace.SessionStateProxy.SetVariable("VerbosePreference", "Continue");
                    if (context.Debug) runspace.SessionStateProxy.SetVariable("DebugPreference", "Continue");

                    ps.Streams.Progress.DataAdded += OnDataAdding;
                    ps.Streams.Verbose.DataAdded += OnDataAdding<VerboseRecord>;
                    ps.Streams.Debug.DataAdded += OnDataAdding<DebugRecord>;
                    ps.Streams.Warning.DataAdded += OnDataAdding<WarningRecord>;

                    if (context.SetExecutionPolicyUnrestricted)
                    {
                        ps.AddScript(PowerShellConstants.SetExecutionPolicy).AddStatement();
                    }

                    var prefix = typeof(PowerShellFunctions).Namespace + ".ResourceScripts.";
                    var index = 0;
                    foreach (var module in context.LoadModules)
                    {
                        Directory.CreateDirectory(moduleFolder);
                        var name = module.Type == ScriptType.Inline ? $"module{index}.psm1" : module.Script.Replace(prefix, string.Empty);
                        var path = Path.Combine(moduleFolder, name);
                        File.WriteAllText(path, GetScript(module, asm));
                        ps.AddModule(path);
                        ps.AddStatement();
                        index++;
                    }

                    foreach (var script in context.LoadScripts)
                    {
                        ps.AddScript(GetScript(script, asm)).AddStatement();
                    }

                    ps.AddCommand(context.Function);
                    foreach (var parameter in context.Parameters)
                    {
                        ps.AddParameter(parameter.Key, parameter.Value);
                    }

                    result.Result = ps.Invoke();
                    result.Errors = ps.Streams.Error.Select(e => e.ToString()).ToArray();
                    result.Success = true;
                }
                catch (Exception exc) when (!context.ThrowExceptions)
                {
                    Log.Error(exc, "Step {0}: {1} failed", context.Step, context.Function);
                    result.Errors = ps.Streams.Error.Select(e => e.ToString()).Append(exc.Message).ToArray();
                    result.Success = false;
                }
                finally
                {
                    if (Directory.Exists(moduleFolder))
                    {
                        Directory.Delete(moduleFolder, true);
                    }
                }
            }

            return result;
        }
    }
}
