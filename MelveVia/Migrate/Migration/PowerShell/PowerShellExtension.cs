/*
 * Adds a "using module" statement for the given module to a PowerShell object's command list.
 */
using System.Management.Automation;

namespace MelveVia.Migrate.Migration.PowerShell
{
    public static class PowerShellExtension
    {
        public static void AddModule(this System.Management.Automation.PowerShell ps, string moduleCode, string? moduleName = null)
        {
            // Example: moduleCode "M.psm1" with moduleName "X" gives "using module 'M.psm1' -Name
            // X". Without a name, only the path part remains, followed by a space.
            var code = $"using module '{moduleCode}' {(string.IsNullOrEmpty(moduleName) ? string.Empty : "-Name " + moduleName)}";
            ps.AddScript(code);
        }
    }
}
