namespace ObbeNo.Common.User;

/// <summary>
/// Names of the NLog scope properties the programs log with.
/// </summary>
public static class NLogProperties
{
    public const string CustomerId = nameof(CustomerId);

    public const string ConfigurationId = nameof(ConfigurationId);
}
