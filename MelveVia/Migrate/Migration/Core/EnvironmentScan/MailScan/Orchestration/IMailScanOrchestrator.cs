/*
 * Runs a mail scan synchronously from the scan process options.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public interface IMailScanOrchestrator
    {
        void RunScan(EnvironmentScanProcessOptions options);
    }
}
