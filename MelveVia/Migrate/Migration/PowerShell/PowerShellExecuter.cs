/*
 * Runs PowerShell scripts for the migration code. Every pipeline method except RunspaceInvoke
 * shares one runspace per instance, which is opened on first use through ValidateRunspace and
 * configured once by SessionConfigurator. Script inputs reach the script in one of two ways: the
 * parameterized methods turn name/value pairs into a generated param block with named arguments,
 * and the legacy method replaces text inside the script. Each pipeline ends in Out-String, and the
 * text results are joined line by line. After Dispose the runspace is null again, so the next call
 * opens a new one.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using NLog;
// ReSharper disable CheckNamespace

namespace MelveVia.Migrate.Migration.PowerShell
{
    public class PowerShellExecuter
    {
        static readonly Logger Log = LogManager.GetLogger("MelveVia.Migrate.Migration.PowerShell.PowerShellExecuter");

        /// <summary>
        /// Shared runspace, created lazily by ValidateRunspace and reset to null by Dispose.
        /// </summary>
        Runspace _rs;
        /// <summary>
        /// GUID string fixed for the life of the instance. It is passed as $rsid to parameterized
        /// scripts and substituted for "$$" in legacy scripts, so every script run by one executor
        /// sees the same value.
        /// </summary>
        readonly string _rsName = Guid.NewGuid().ToString();

    public PowerShellExecuter()
        {
        }

        /// <summary>
        /// Opens the runspace and keeps it in _rs before configuring it. A temporary PowerShell
        /// object is bound to _rs only so that SessionConfigurator.Configure runs against the
        /// shared session that later pipelines use.
        /// </summary>
        void InitPowerShellEnvironment()
        {
            _rs = RunspaceFactory.CreateRunspace();
            _rs.Open();

            // ReSharper disable once UseAwaitUsing - .Create does not have an async overload
            using (var ps = System.Management.Automation.PowerShell.Create())
            {
                ps.Runspace = _rs;
                SessionConfigurator.Configure(ps);
            }
        }

        /// <summary>
        /// Called at the start of each pipeline method so that the first call, or the first call
        /// after Dispose, gets an open and configured runspace.
        /// </summary>
        void ValidateRunspace()
        {
            if (_rs == null)
            {
                InitPowerShellEnvironment();
            }
        }

        /// <summary>
        /// Runs the script on a PowerShell object created for this call; it neither uses nor
        /// initializes _rs. Error records are returned separately, and no exception is raised for
        /// them.
        /// </summary>
        public ICollection<PSObject> RunspaceInvoke(string script, out List<ErrorRecord> errors)
        {
            return RunspaceInvoke(script, null, out errors);
        }

        ICollection<PSObject> RunspaceInvoke(string script, System.Collections.IEnumerable? input, out List<ErrorRecord> errors)
        {
            // ReSharper disable once UseAwaitUsing - .Create does not have an async overload
            using (var ps = System.Management.Automation.PowerShell.Create())
            {
                ps.AddScript(script);
                var results = ps.Invoke(input);

                // The error stream is copied into a new list so the records are still available
                // after the PowerShell object is disposed.
                errors = new List<ErrorRecord>(ps.Streams.Error);

                return results;
            }
        }

        /// <summary>
        /// Joins each output object with a newline. Because Out-String is the last pipeline
        /// command, items are usually already formatted text.
        /// </summary>
        public string PipelineInvokeParameterized(string script, List<NameValueStringPair> replacementVariables, bool traceScript = false)
        {
            // Out-String without -Stream usually emits one string for the whole output. A single
            // string "a" therefore becomes "a" followed by a newline.
            var result = PipelineInvokeParameterizedScript(script, replacementVariables, traceScript);
            var sb = new StringBuilder();
            foreach (var item in result)
            {
                sb.Append(item);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public ICollection<PSObject> PipelineInvokeParameterizedScript(string script, List<NameValueStringPair> replacementVariables, bool traceScript = false)
        {
            // Example: the pair {SearchCriteria, "x"} adds ",$queryCriteria" to the param block,
            // passes queryCriteria="x", and, when tracing, logs "$queryCriteria = x". A pair named
            // Password becomes $SecureString and is traced with an empty value.
            return PipelineInvokeScript(script, (paramLst, traceLst, psParams) =>
                                                {
                                                    foreach (var nvp in replacementVariables)
                                                    {
                                                        var paramName = this.NormalizeVariableName(nvp.Name);
                                                        // Names that normalize to empty are skipped
                                                        // entirely: they are neither declared nor passed.
                                                        // Two pairs that normalize to the same name would
                                                        // declare it twice, which PowerShell rejects when it
                                                        // parses the param block.
                                                        if (string.IsNullOrEmpty(paramName)) continue;
                                                        // Appends each variable to the single param block.
                                                        paramLst.AppendFormat(",${0}", paramName);
                                                        var commandParam = new CommandParameter(paramName, nvp.Value);
                                                        psParams.Add(commandParam);
                                                        if (!traceScript) continue;
                                                        // Masks the value when the normalized name is Password,
                                                        // SecureString, scriptsPassword or SecureStringPlain.
                                                        var scriptValue = paramName == "Password" || paramName == "SecureString" || paramName == "scriptsPassword" || paramName == "SecureStringPlain" ? string.Empty : nvp.Value;
                                                        traceLst.AppendLine($"${paramName} = {scriptValue}");
                                                    }
                                                }, traceScript);
        }

        /// <summary>
        /// Passes any object as one named parameter. The name is used without normalization, and no
        /// trace line is written for it, so the traced parameter block is empty.
        /// </summary>
        public ICollection<PSObject> PipelineInvokeWithCustomObjectScript(string script, string parameterName, object parameterValue, bool traceScript = false)
        {
            return PipelineInvokeScript(script, (paramLst, traceLst, psParams) =>
                                                    {
                                                        paramLst.Append($",${parameterName}");
                                                        var param = new CommandParameter(parameterName, parameterValue);
                                                        psParams.Add(param);
                                                    }, traceScript);
        }

        /// <summary>
        /// Builds "[CmdletBinding()]" plus param lines, prepends them to the script, and runs it as
        /// a script command with named parameters. "rsid" is always added to the parameter list and
        /// declared first in the param block.
        /// </summary>
        ICollection<PSObject> PipelineInvokeScript(string script, Action<StringBuilder, StringBuilder, List<CommandParameter>> addParameters, bool traceScript)
        {
            // Example of the text built from one SearchCriteria pair:
            // "[CmdletBinding()]\r\nparam($rsid,$queryCriteria)\r\n" followed by the original
            // script.
            ValidateRunspace();
            var ps = _rs.CreatePipeline();

            var parameterList = new List<CommandParameter>();
            var paramScriptBlock = new StringBuilder("[CmdletBinding()]\r\nparam($rsid");
            parameterList.Add(new CommandParameter("rsid", _rsName));
            var traceScriptBlock = new StringBuilder();

            addParameters(paramScriptBlock, traceScriptBlock, parameterList);

            // The trace shows the script before the param block is prepended.
            if (traceScript)
            {
                Log.Trace("---");
                Log.Trace("Parameters:");
                Log.Trace(traceScriptBlock.ToString());
                Log.Trace(script);
                Log.Trace("-------------------------------------------");
            }

            // TrimEnd(',') only removes trailing commas. The generated block ends with a parameter
            // name, so normally nothing is removed.
            script = $"{paramScriptBlock.ToString().TrimEnd(',')})\r\n{script}";

            // The second argument marks the text as a script, so the generated param block is
            // parsed and the CommandParameters added below bind to it by name.
            var cmd = new Command(script, true, false);
            // ReSharper disable once LoopCanBeConvertedToQuery - parameterList is a List<>
            foreach (var p in parameterList)
            {
                cmd!.Parameters!.Add(p);
            }

            ps.Commands!.Add(cmd);
            // Added after the script command, so Out-String formats the script's output.
            ps!.Commands!.Add("Out-String");

            // If Invoke throws, any records on the pipeline error reader are read until the end of
            // the pipeline and logged with the exception, which is then rethrown unchanged. When
            // no error records exist, nothing is logged here.
            try
            {
                return ps.Invoke();
            }
            catch (Exception exc)
            {
                if (ps.Error!.Count > 0)
                {
                    var sb = new StringBuilder();

                    while (!ps!.Error!.EndOfPipeline)
                    {
                        sb.AppendLine(ps!.Error!.Read()!.ToString());
                    }

                    Log.Error(exc, sb.ToString());
                }
                throw;
            }
        }

        /// <summary>
        /// Inserts values by text replacement instead of parameters. A pair is skipped when its
        /// name is null or empty, its value is null, or the script does not contain the name.
        /// Replacements are applied to the growing script in list order, so text inserted by an
        /// earlier pair is searched by later pairs.
        /// </summary>
        public string PipelineInvokeLegacy(string script, List<NameValueStringPair> replacementVariables)
        {
            ValidateRunspace();
            Log.Debug("Script received:{0}", script);

            var sbVariables = new StringBuilder();
            if (replacementVariables != null)
            {
                foreach (var nvp in replacementVariables)
                {
                    if (string.IsNullOrEmpty(nvp?.Name) || nvp.Value == null)
                    {
                        continue;
                    }

                    if (!script.Contains(nvp.Name)) continue;

                    // The trace log shows conflictInfo, tenantSettings and password values as empty.
                    // Other values are logged as they are.
                    var scriptValue = nvp!.Name == "conflictInfo" || nvp.Name == "tenantSettings" || nvp.Name == "Password" || nvp.Name == "SecureString" || nvp.Name == "scriptsPassword" || nvp.Name == "SecureStringPlain" ? string.Empty : nvp.Value;
                    sbVariables.AppendLine($"${nvp.Name} = {scriptValue}");

                    script = script.Replace(StringUtil.EscapePs(nvp.Name), StringUtil.EscapePs(nvp.Value));
                }
            }

            // Runs after all variable substitution, so a "$$" brought in by a value also becomes
            // the GUID.
            script = script.Replace("$$", _rsName);

            Log.Trace("Variables:\n{0}", sbVariables.ToString());

            // Uses the same shared runspace and the same output joining as the parameterized path,
            // but no parameters are passed.
            var ps = _rs.CreatePipeline();
            ps.Commands.AddScript(script);
            ps.Commands.Add("Out-String");

            try
            {
                var psOutput = ps.Invoke();
                var sb = new StringBuilder();
                foreach (var item in psOutput)
                {
                    sb.Append(item);
                    sb.AppendLine();
                }
                return sb.ToString();
            }
            catch (Exception exc)
            {
                if (ps.Error!.Count > 0)
                {
                    var sb = new StringBuilder();

                    while (!ps.Error!.EndOfPipeline)
                    {
                        sb.AppendLine(ps.Error!.Read()!.ToString());
                    }

                    Log.Error(exc, sb.ToString());
                }
                throw;
            }
        }

        /// <summary>
        /// Out-String -Stream -Width 120 emits one string per rendered line, wrapped at 120
        /// characters. Each line is trimmed and then re-joined, so indentation is lost while blank
        /// lines stay as empty lines. This method has no catch, so failures reach the caller
        /// without being logged.
        /// </summary>
        public string PipelineInvoke(string script)
        {
            ValidateRunspace();
            var ps = _rs.CreatePipeline();
            ps.Commands.AddScript(script);
            var command = new Command("Out-String");
            command.Parameters.Add(new CommandParameter("Width", 120));
            command.Parameters.Add(new CommandParameter("Stream"));
            ps.Commands.Add(command);
            ps.StateChanged += new EventHandler<PipelineStateEventArgs>(PS_StateChanged);
            Collection<PSObject> results = ps.Invoke();

            var output = new StringBuilder();
            foreach (var result in results)
            {
                output.AppendLine(result.ToString().Trim());
            }

            return output.ToString();
        }

        /// <summary>
        /// Runs on each pipeline state change. The output count it prints is whatever has been
        /// collected at the moment of that change.
        /// </summary>
        void PS_StateChanged(object sender, PipelineStateEventArgs e)
        {
            var pipeline = (Pipeline)sender;
            Console.WriteLine($"State is {e.PipelineStateInfo.State}.");
            Console.WriteLine($"Output count: {pipeline.Output.Count}.");
        }

        /// <summary>
        /// Closes and disposes the runspace, then clears _rs. A second Dispose then does nothing,
        /// and a later pipeline call opens a new runspace.
        /// </summary>
        public void Dispose()
        {
            if (_rs != null)
            {
                _rs.Close();
                _rs.Dispose();
            }

            _rs = null;
        }

        /// <summary>
        /// Maps known input names to script parameter names. Only SearchCriteria, Password,
        /// certificateBinary2Certificate2Collection, conflictInfoPathFolder and conflictInfoEmail
        /// are renamed. Any other name passes unchanged if it fits the regex; otherwise it becomes
        /// empty, and the caller skips it.
        /// </summary>
        string NormalizeVariableName(string name)
        {
            var result = string.Empty;

            switch (name)
            {
                case "domainInfo":
                    result = "domainInfo";
                    break;
                case "SearchCriteria":
                    result = "queryCriteria";
                    break;
                case "logonWorkstation":
                    result = "logonWorkstation";
                    break;
                case "Password":
                    result = "SecureString";
                    break;
                case "scriptsPassword":
                    result = "scriptsPassword";
                    break;
                case "authExtensionId":
                    result = "authExtensionId";
                    break;
                case "SecureStringPlain":
                    result = "SecureStringPlain";
                    break;
                case "certificateBinary":
                    result = "certificateBinary";
                    break;
                case "mfaReminderSettings":
                    result = "mfaReminderSettings";
                    break;
                case "scriptsExtensionId":
                    result = "scriptsExtensionId";
                    break;
                case "profilePath2":
                    result = "profilePath2";
                    break;
                case "tenantName2":
                    result = "tenantName2";
                    break;
                case "certificateBinary2Certificate2Collection":
                    result = "certificateBinary2";
                    break;
                case "duoAdminApiConfigurationValue":
                    result = "duoAdminApiConfigurationValue";
                    break;
                case "createAdConnectionScript":
                    result = "createAdConnectionScript";
                    break;
                case "conflictInfoPathFolder":
                    result = "folder";
                    break;
                case "conflictInfoEmail":
                    result = "emailAddress";
                    break;
                default:
                    // Accepts letters, digits, underscore, whitespace and hyphen. For example,
                    // "user.name" fails because of the dot and yields empty. A null name reaches
                    // this case, and IsMatch throws on it.
                    var reIsValidVariableName = new Regex(@"^[a-zA-Z_0-9\sis-]+$");

                    // check for acceptable variable name
                    if (reIsValidVariableName.IsMatch(name))
                    {
                        result = name;
                    }
                    else
                    {
                        Log.Warn("Invalid Constant Variable in Regex pool - {0}", name);
                        result = string.Empty;
                    }
                    break;
            }

            return result;
        }
    }
}
