/*
 * Command-line model bound by the CommandLine library, where Mode picks the operation and Version
 * is always required. The other options carry names, a connection string, role flags, a capacity
 * and port numbers. Each optional value falls back to its attribute default, which matches its
 * property initializer.
 */
using CommandLine;

namespace MelveVia.Installer.Utils.Models;

/// <summary>
/// Operations chosen with -m; the command-line value must name one of these members.
/// </summary>
enum Mode
{
    InstallService,
    UninstallService,
    IISSiteSetup,
    StatsProcessor,
    InstallServiceController,
    UninstallServiceController
}

/// <summary>
/// Every string option starts as empty or "false", never null, so consumers can test for empty
/// instead of null.
/// </summary>
class Arguments
{
    // -m InstallService | UninstallService | IISSiteSetup | StatsProcessor | InstallServiceController | UninstallServiceController
    [Option('m', "mode", Required = true)]
    public Mode Mode { get; set; }

    // -v 5.2.3
    [Option('v', "version", Required = true)]
    public string Version { get; set; } = "";

    // -n "Migrate Service"
    [Option('n', "serviceName", Required = false, Default = "")]
    public string ServiceName { get; set; } = "";

    // -a "AppPool"
    [Option('a', "applicationPool", Required = false, Default = "")]
    public string ApplicationPoolName { get; set; } = "";

    // -s "Default web site"
    [Option('s', "siteName", Required = false, Default = "")]
    public string SiteName { get; set; } = "";

    // -c "DBID=***;DB_HOST=***;DB_NAME=***;DB_USER=***;DB_Password=***;"
    [Option('c', "connString", Required = false, Default = "")]
    public string ConnectionString { get; set; } = "";

    // --primary
    [Option("primary", Required = false, Default = "false")]
    public string InstallPrimaryValue { get; set; } = "false";
    /// <summary>
    /// Any value bool.TryParse rejects counts as false, so "--primary yes" gives false while "True"
    /// gives true.
    /// </summary>
    public bool InstallPrimary => bool.TryParse(InstallPrimaryValue, out var v) && v;

    // --secondary
    [Option("secondary", Required = false, Default = "false")]
    public string InstallSecondaryValue { get; set; } = "false";
    /// <summary>
    /// Read the same way as InstallPrimary; nothing here stops both flags from being true at once.
    /// </summary>
    public bool InstallSecondary => bool.TryParse(InstallSecondaryValue, out var v) && v;

    // --capacity 10
    [Option("capacity", Required = false, Default = 20)]
    public int MaxUsersPerNode { get; set; } = 20;

    // --primaryPort 30061
    [Option("primaryPort", Required = false, Default = 30061)]
    public int PrimaryServicePort { get; set; } = 30061;

    // --secondaryPort 30062
    [Option("secondaryPort", Required = false, Default = 30062)]
    public int SecondaryServicePort { get; set; } = 30062;

    // --resultsLogsPort 30063
    [Option("resultsLogsPort", Required = false, Default = 30063)]
    public int ResultsLogsServicePort { get; set; } = 30063;
    
    // --serviceControllerPort 30064
    [Option("serviceControllerPort", Required = false, Default = 30064)]
    public int ServiceControllerPort { get; set; } = 30064;
}
