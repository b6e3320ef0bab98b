using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Reflection;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Builds Process objects for helper executables without starting them. The caller starts and
    /// disposes them.
    /// </summary>
    public class ProcessUtils
    {
        public ProcessUtils()
        {
        }

        #region Starting Processes

        /// <summary>
        /// Creates the process given the name of the process and the supplied argument list.
        /// The process to be created is relative to the supplied path.
        /// </summary>
        /// <param name="pathToExecutable">The path to executable.</param>
        /// <param name="processName">Name of the process.</param>
        /// <param name="argumentList">The argument list.</param>
        /// <returns></returns>
        public static Process CreateProcessWithPath(string pathToExecutable, string processName,
            Dictionary<string, string> argumentList)
        {
            // Arguments are formatted as /key:"value".
            Process process = createProcessStartInfo(argumentList);

            // Set the name for the process.
            process.StartInfo.FileName = Path.Combine(pathToExecutable, processName);

            process.StartInfo.UseShellExecute = false;

            return process;
        }

        /// <summary>
        /// No arguments are set here. Variables are added to the inherited environment, and Add
        /// throws if a key already exists.
        /// </summary>
        public static Process CreateProcessWithEnvironmentVariables(string processName,
           Dictionary<string, string> environmentVariables)
        {
            ThrowIf.Argument.IsEmpty(processName, nameof(processName));

            string curDir = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;

            if (environmentVariables != null)
            {
                foreach (KeyValuePair<string, string> pair in environmentVariables)
                {
                    process.StartInfo.EnvironmentVariables.Add(pair.Key, pair.Value);
                }
            }

            // Resolved against the folder holding this assembly, not the current directory.
            process.StartInfo.FileName = $"{curDir}{Path.DirectorySeparatorChar}{processName}";
            process.StartInfo.UseShellExecute = false;
            return process;
        }

        /// <summary>
        /// Creates the process given the name of the process and the supplied argument list.
        /// The process to be created is relative to the currently loaded assembly (it's location)
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <param name="argumentList">The argument list.</param>
        /// <returns></returns>
        public static Process CreateProcess(string processName, Dictionary<string, string> argumentList)
        {
            string curDir = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);

            // UseShellExecute keeps its default, which is false on .NET Core, so this behaves like
            // the other builders.
            Process process = createProcessStartInfo(argumentList);

            // Set the name for the process.
            process.StartInfo.FileName = $"{curDir}{Path.DirectorySeparatorChar}{processName}";

            return process;
        }

        /// <summary>
        /// Creates the process given the name of the process and the supplied argument list.
        /// The process to be created is relative to the currently loaded assembly (it's location)
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <param name="argumentList">The argument list.</param>
        /// <returns></returns>
        public static Process CreateProcessWithWorkingDirectorySet(string processName,
            Dictionary<string, string> argumentList)
        {
            string curDir = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);

            Process process = createProcessStartInfo(argumentList);

            // Set the name for the process.
            process.StartInfo.FileName = processName;
            process.StartInfo.WorkingDirectory = curDir;
            process.StartInfo.UseShellExecute = false;

            return process;
        }

        private static Process createProcessStartInfo(Dictionary<string, string> argumentList)
        {
            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;

            // Null or empty lists leave Arguments empty.
            if (argumentList != null && argumentList.Count > 0)
            {
                StringBuilder arguments = new StringBuilder();
                string delimiter = " ";
                // Keys are written in the dictionary's enumeration order. Each argument gets a
                // leading space, so the string starts with one.
                foreach (string key in argumentList.Keys)
                {
                    // Delimit the arguments first off.
                    arguments.Append(delimiter);

                    // Build an argument in windows cmd line parameter format.
                    arguments.Append(string.Format("/{0}", key));

                    // Put in the encapsulated data for the value.
                    if (argumentList[key] != null)
                    {
                        // Inner quotes are escaped as \". Trailing backslashes are doubled so they
                        // do not escape the closing quote. A null value gives a bare /key flag.
                        string value = argumentList[key].Replace("\"", "\\\"");
                        int trailingBackslashes = value.Length - value.TrimEnd('\\').Length;
                        arguments.Append(string.Format(":\"{0}{1}\"", value, new string('\\', trailingBackslashes)));
                    }
                }
                process.StartInfo.Arguments = arguments.ToString();
            }
            return process;
        }

        public static void StartSimpleProcess(string fileName)
        {
            try
            {
                // Any failure to start is swallowed, so callers cannot tell whether it worked.
                Process.Start(fileName);
            }
            catch
            {
            }
        }
        #endregion
    }
}
