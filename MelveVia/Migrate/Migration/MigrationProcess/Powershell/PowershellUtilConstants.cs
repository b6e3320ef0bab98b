namespace MelveVia.Migrate.Migration.MigrationProcess.Powershell
{
    /// <summary>
    /// Names of the PowerShell scripts the migration process runs for mailbox delegates (resources
    /// beside PowerShellFunctions, as PowerShellScriptHelper.GetScript finds them).
    /// </summary>
    public static class PowershellUtilConstants
    {
        public const string GetDelegatesScript = "GetDelegates.ps1";
        public const string SetDelegatesScript = "SetDelegates.ps1";
    }
}
