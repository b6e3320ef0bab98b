namespace MelveVia.Web.API.Constants
{
    /// <summary>
    /// Names of the PowerShell functions whose results the service's callback treats apart. No file
    /// holds their names: each gives its own.
    /// </summary>
    public static class PowerShellActions
    {
        public const string ProcessAzureTenantGetAll = nameof(ProcessAzureTenantGetAll);

        public const string ProcessAzureTenantGetAllDelegated = nameof(ProcessAzureTenantGetAllDelegated);
    }

    /// <summary>
    /// Keys of a PowerShell function's context parameters.
    /// </summary>
    public static class PowerShellParameterKeys
    {
        public const string IsDelegated = nameof(IsDelegated);
    }
}
