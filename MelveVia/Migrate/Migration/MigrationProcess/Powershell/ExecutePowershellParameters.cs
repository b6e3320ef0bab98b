/*
 * Bundles the inputs of one PowerShell run: the configuration and optional migration item, the
 * script and its replacement variables, a step label for status and logs, and flags that choose
 * executor reuse, legacy invocation, rethrow and check-only reporting.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.Powershell
{
    public class ExecutePowershellParameters
    {
        public Configuration Configuration { get; set; }

        public UserConfiguration MigrationItem { get; set; }

        public string Script { get; set; }

        public List<NameValueStringPair> ReplacementVars { get; set; }

        public string Step { get; set; }

        public bool ThrowException { get; set; }

        public bool CheckUsersOnly { get; set; }

        public bool IsInitOrTeardownSessionCall { get; set; }

        public bool UseLegacyExecution { get; set; }
    }
}
