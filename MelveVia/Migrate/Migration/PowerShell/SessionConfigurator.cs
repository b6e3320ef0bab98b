// ReSharper disable CheckNamespace

namespace MelveVia.Migrate.Migration.PowerShell
{
    /// <summary>
    /// Prepares a freshly opened runspace: the execution policy is lifted for this process only, so
    /// the scripts the executers run are not blocked by the machine's policy.
    /// </summary>
    public static class SessionConfigurator
    {
        public static void Configure(System.Management.Automation.PowerShell ps)
        {
            ps.AddScript(PowerShellConstants.SetExecutionPolicy);
            ps.Invoke();
            ps.Commands.Clear();
        }
    }
}
