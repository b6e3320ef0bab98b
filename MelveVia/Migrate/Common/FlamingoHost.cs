namespace MelveVia.Migrate.Common;

public class FlamingoHost
{
    #region Public Methods

    /// <summary>
    ///     Gets the FlamingoHostname from Environment variable
    /// </summary>
    /// <returns>FlamingoHostname</returns>
    public static string GetPrimary()
    {
        // Read from the machine scope; returns null if unset, despite the non-nullable return
        // type.
        return Environment.GetEnvironmentVariable("FlamingoHostname", EnvironmentVariableTarget.Machine)!;
    }

    /// <summary>
    ///     Sets the primary host's hostname to and Environment variable 
    /// </summary>
    /// <param name="currentHostName">Current host name</param>
    public static void SetPrimary(string? currentHostName)
    {
        // Writing machine-scope variables needs administrative rights on Windows. A null value
        // removes the variable.
        Environment.SetEnvironmentVariable("FlamingoHostname", currentHostName, EnvironmentVariableTarget.Machine);
    }

    public static void SetGrpcDnsResolver()
    {
        // Stored at machine scope, so it only affects processes started afterwards, not the one
        // running now.
        Environment.SetEnvironmentVariable("GRPC_DNS_RESOLVER", "native", EnvironmentVariableTarget.Machine);
    }

    #endregion
}
