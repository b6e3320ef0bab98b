namespace MelveVia.Web.API.Constants
{
    /// <summary>
    /// Names of the PowerShell functions whose results the service's callback treats apart: the
    /// functions that the Azure AD application contexts of PowerShellFunctions run.
    /// </summary>
    public static class PowerShellActions
    {
        public const string ProcessAzureTenantGetAll = MelveVia.Migrate.Migration.PowerShell.Scripts.PowerShellFunctions.FunctionNames.CreateAppRegistration;

        public const string ProcessAzureTenantGetAllDelegated = MelveVia.Migrate.Migration.PowerShell.Scripts.PowerShellFunctions.FunctionNames.CreateAppDelegatedRegistration;
    }

    /// <summary>
    /// Keys of a PowerShell function's context parameters.
    /// </summary>
    public static class PowerShellParameterKeys
    {
        public const string IsDelegated = nameof(IsDelegated);
    }
}
