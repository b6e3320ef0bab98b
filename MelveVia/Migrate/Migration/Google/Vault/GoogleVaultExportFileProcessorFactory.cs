/*
 * The factory hands out a new GoogleVaultExportFileProcessor on every call, and each one is built
 * around the single shared common-logic instance given to the factory.
 */
using System;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Vault
{
    public class GoogleVaultExportFileProcessorFactory : IGoogleVaultExportFileProcessorFactory
    {
        static NLog.Logger logger = LogManager.GetLogger("GoogleVaultExportFileProcessorFactory");

        readonly IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon;

        public GoogleVaultExportFileProcessorFactory(IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
        {
            // A null dependency is rejected at construction, so every processor created later
            // receives a non-null common instance.
            this.exportFileProcessorCommon = exportFileProcessorCommon ?? throw new ArgumentNullException(nameof(exportFileProcessorCommon));
        }

        public IGoogleVaultExportFileProcessor GetExportFileProcessor()
        {
            return new GoogleVaultExportFileProcessor(exportFileProcessorCommon);
        }
    }
}
