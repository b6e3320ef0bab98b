/*
 * Runs a PowerShell function described by a PowerShellFunctionContext, with script text taken
 * either inline or from an assembly's embedded resources. By default, executions from every
 * instance are serialized by one static lock; passing useLocking false lets calls run
 * concurrently. Data-added handlers log progress and informational records at trace level.
 */
using System.Management.Automation;
using System.Reflection;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.PowerShell
{
    public partial class PowerShellFunctionExecutor : IPowerShellFunctionExecutor
    {
        static readonly Logger Log = LogManager.GetLogger(typeof(PowerShellFunctionExecutor).FullName);

        /// <summary>
        /// Static, so locking serializes executions across all instances, not just within one.
        /// </summary>
        static readonly object Locker = new object();

        /// <summary>
        /// Executor to run PowerShell scripts and returns the result
        /// </summary>
        /// <param name="context">PowerShell function context</param>

        public PowerShellFunctionResult Execute(PowerShellFunctionContext context, bool useLocking = true)
        {
            // Uses the assembly that contains this class as the embedded script source.
            return Execute(context, Assembly.GetExecutingAssembly(), useLocking);
        }

        public PowerShellFunctionResult Execute(PowerShellFunctionContext context, Assembly embeddedScriptSource, bool useLocking = true)
        {
            if (embeddedScriptSource == null)
            {
                embeddedScriptSource = Assembly.GetExecutingAssembly();
            }

            // An empty function name returns Success true without running anything; Result and
            // Errors keep their empty defaults.
            if (string.IsNullOrEmpty(context.Function))
            {
                return new PowerShellFunctionResult
                {
                    Success = true // all empty result are successful, caller of this function should observe this rule
                };
            }

            PowerShellFunctionResult result;

            // With locking, the lock is held for the whole function execution.
            if (useLocking)
            {
                lock (Locker)
                {
                    result = ExecuteFunction(context, embeddedScriptSource);
                }
            }
            else
            {
                return ExecuteFunction(context, embeddedScriptSource);
            }

            return result;
        }

        /// <summary>
        /// Logs the Activity of the progress record just added. The sender must be a
        /// PSDataCollection&lt;ProgressRecord&gt;, or the cast throws.
        /// </summary>
        void OnDataAdding(object? sender, DataAddedEventArgs e) => Log.Trace("Rx ProgressRecord: {0}", ((PSDataCollection<ProgressRecord>)sender!)[e.Index]?.Activity);

        /// <summary>
        /// Generic form for informational records such as warning, verbose or debug records. It
        /// logs the record type name and the message at the added index.
        /// </summary>
        void OnDataAdding<T>(object? sender, DataAddedEventArgs e) where T : InformationalRecord
        {
            Log.Trace("Rx {0}: {1}", typeof(T).Name, ((PSDataCollection<T>)sender!)[e.Index]?.Message);
        }

        /// <summary>
        /// Inline references return their Script text as is. Resource references treat Script as
        /// the full manifest resource name; a blank name returns empty, and a name with no matching
        /// resource throws PowerShellFunctionException.
        /// </summary>
        string GetScript(ScriptReference reference, Assembly asm)
        {
            if (reference.Type == ScriptType.Inline)
            {
                return reference.Script;
            }

            if (string.IsNullOrWhiteSpace(reference.Script))
            {
                return string.Empty;
            }

            Log.Trace("Loading script from {0} using {1}", reference.Script, asm.FullName);

            using (var resourceStream = asm.GetManifestResourceStream(reference.Script))
            {
                if (resourceStream == null)
                {
                    throw new PowerShellFunctionException("Cannot load the script: " + reference.Script);
                }

                using (var streamReader = new StreamReader(resourceStream))
                {
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }
    }
}
