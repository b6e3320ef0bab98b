namespace MelveVia.Migrate.Migration.MigrationProcess;

/// <summary>
/// The environment variables through which the single-server thread controller hands a migration
/// worker its job.
/// </summary>
public static class EnvVariableBuilder
{
    /// <summary>
    /// The import name of the user to migrate.
    /// </summary>
    public const string CMMIGRATIONTYPE = "CMMIGRATIONTYPE";

    public const string CMCONFIGFILE = "CMCONFIGFILE";

    /// <summary>
    /// The name of the assembly that started the worker.
    /// </summary>
    public const string CMEXEFILE = "CMEXEFILE";

    public const string CMEXECUTETYPE = "CMEXECUTETYPE";

    public const string CMSYSTEMADDRESSBOOK = "CMSYSTEMADDRESSBOOK";

    public const string CMCHECKONLY = "CMCHECKONLY";

    public const string CMDEBUGLEVEL = "CMDEBUGLEVEL";

    public const string CMFORCEFAILURE = "CMFORCEFAILURE";

    /// <summary>
    /// The item a restarted worker skips.
    /// </summary>
    public const string CMSKIPID = "CMSKIPID";
}
