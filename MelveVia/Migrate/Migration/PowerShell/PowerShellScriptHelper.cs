/*
 * Loads PowerShell script text embedded as resources and parses a two-line client id and secret
 * from script output.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.PowerShell.Scripts;
using System.Reflection;

namespace MelveVia.Migrate.Migration.PowerShell
{
    public static class PowerShellScriptHelper
    {
        public static string GetScript(string scriptName, Assembly? assembly = null)
        {
            if (assembly == null)
            {
                assembly = Assembly.GetExecutingAssembly();
            }

            // Resource names are prefixed with the namespace of PowerShellFunctions. For example,
            // "Get.ps1" is looked up as that namespace followed by ".Get.ps1", so scripts must be
            // embedded under that namespace.
            string name = typeof(PowerShellFunctions).Namespace + "." + scriptName;
            using (Stream? stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new PowerShellException("Cannot load the script: " + scriptName);
                }

                using (var streamReader = new StreamReader(stream))
                {
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }

        public static (string ClientId, string ClientSecret) ExtractClientIdSecret(string psResult)
        {
            ThrowIf.Argument.IsEmpty(psResult, nameof(psResult));

            // Splitting uses the platform newline and drops empty entries. On Windows,
            // "id\r\nsecret\r\n" gives ["id", "secret"], so a trailing newline from Out-String
            // does no harm.
            var results = psResult.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            if (results == null)
            {
                throw new PowerShellException("Null response from PowerShell script");
            }

            // Output must hold exactly two non-empty lines: the first is taken as the client id
            // and the second as the secret. Any extra output line makes this throw.
            if (results.Length != 2)
            {
                throw new PowerShellException("Could not extract two values from PowerShell script response");
            }

            var (clientId, clientSecret) = (results[0], results[1]);

            ThrowIf.Argument.IsEmpty(clientId, "clientId from PowerShell script");
            ThrowIf.Argument.IsEmpty(clientSecret, nameof(clientSecret));

            return (clientId, clientSecret);
        }
    }
}
