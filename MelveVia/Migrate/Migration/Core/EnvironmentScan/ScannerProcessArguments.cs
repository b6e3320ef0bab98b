/*
 * Carries the configuration path and scan process options for a scanner run, with no validation or
 * defaults.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public class ScannerProcessArguments
    {
        public ScannerProcessArguments()
        {

        }

        // Path to configuration
        public string ConfigurationPath { get; set; }

        public EnvironmentScanProcessOptions Options { get; set; }
    }
}
