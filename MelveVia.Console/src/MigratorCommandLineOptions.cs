/*
 * Command-line options with a flag for showing the remote connection tab.
 */
using MelveVia.Migrate.Common;

public sealed class MigratorCommandLineOptions : CommandLineParser
{
    public bool ShowRemoteConnectionTab { get; set; }
}
