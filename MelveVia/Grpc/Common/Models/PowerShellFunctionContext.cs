/*
 * Names a PowerShell function to run, the modules and scripts to load, its parameters, a step name
 * and run switches.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    public class PowerShellFunctionContext
    {
        /// <summary>
        /// Both script lists default to fixed-size empty arrays, so Add throws
        /// NotSupportedException until a new list is assigned.
        /// </summary>
        public IList<ScriptReference> LoadModules { get; set; } = Array.Empty<ScriptReference>();

        public IList<ScriptReference> LoadScripts { get; set; } = Array.Empty<ScriptReference>();

        public string Function { get; set; }

        public IDictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        public string Step { get; set; }

        public bool ThrowExceptions { get; set; }

        public bool SetExecutionPolicyUnrestricted { get; set; }

        public bool Verbose { get; set; }

        public bool Debug { get; set; }
    }
}
