using System.Reflection;

namespace MelveVia.Migrate.Common
{
    public class AssemblyLoader
    {
        public const string SystemManagementAutomation = "System.Management.Automation";

        public AssemblyLoader() { }

        /// <summary>
        /// Loads an assembly into the current application domain
        /// </summary>
        /// <param name="name">
        /// short name of the assembly to load (for example, we load Microsoft.Exchange.Net using "Microsoft.Exchange.Net").
        /// </param>
        /// <returns>True if we successfully loaded the assembly, false otherwise</returns>
        public static bool LoadAssembly(string name)
        {
            // Returns false rather than throwing when nothing matches the partial name.
            return Assembly.LoadWithPartialName(name) != null;
        }
    }
}
