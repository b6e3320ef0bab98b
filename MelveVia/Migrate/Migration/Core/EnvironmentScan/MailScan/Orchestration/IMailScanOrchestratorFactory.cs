/*
 * Returns a mail scan orchestrator built for a given configuration.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public interface IMailScanOrchestratorFactory
    {
        IMailScanOrchestrator GetOrchestrator(Configuration configuration);
    }
}
