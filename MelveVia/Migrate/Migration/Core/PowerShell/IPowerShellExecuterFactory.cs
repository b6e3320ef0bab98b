/*
 * Builds a disposable PowerShell executer for a given domain.
 */
namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public interface IPowerShellExecuterFactory
    {
        IPowerShellExecuter BuildPowerShellExecuter(string domain);
    }
}
