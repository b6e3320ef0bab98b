
/*
 * Sorts import (target) and export (source) platform values into families: Exchange versions,
 * Exchange Web Services, cloud storage, Google and IMAP. The wider sets are built by calling the
 * narrower ones; for example, IsExchangeWSExportPlatform adds ExchangeOnlineArchive to the
 * Office365, HostedExchange and Exchange 2007+ chain. Every method is static, and the public
 * constructor holds no state.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class PlatformVersionHelper
    {
        public PlatformVersionHelper()
        {
        }
        /// <summary>
        /// Equals IsExchangeWSImportPlatform without Exchange2007. It includes both Office365 and
        /// ExchangeOnlineArchive.
        /// </summary>
        public static bool IsExchangeWSImportVersionNewerThan2007(MigrationPlatformImport platform)
        {
            return platform == MigrationPlatformImport.Exchange2010 ||
                   platform == MigrationPlatformImport.Exchange2013 ||
                   platform == MigrationPlatformImport.Exchange2016 ||
                   platform == MigrationPlatformImport.Exchange2019 ||
                   platform == MigrationPlatformImport.Office365 ||
                   platform == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// Exchange2007 through Exchange2019 only; cloud targets are added by the wider checks
        /// below.
        /// </summary>
        public static bool IsImportPlatformExchange2007Plus(MigrationPlatformImport platform)
        {
            return platform == MigrationPlatformImport.Exchange2007 ||
                   platform == MigrationPlatformImport.Exchange2010 ||
                   platform == MigrationPlatformImport.Exchange2013 ||
                   platform == MigrationPlatformImport.Exchange2016 ||
                   platform == MigrationPlatformImport.Exchange2019;
        }

        public static bool IsImportPlatformO365AndExchange2007Plus(MigrationPlatformImport platform)
        {
            // Adds Office365 to the on-premises set; IsExchangeWSImportPlatform then adds
            // ExchangeOnlineArchive on top.
            return IsImportPlatformExchange2007Plus(platform) || platform == MigrationPlatformImport.Office365;
        }

        public static bool IsExchangeWSImportPlatform(MigrationPlatformImport platform)
        {
            return IsImportPlatformO365AndExchange2007Plus(platform) ||
                   platform == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// The same three members as PlatformHelper.IsCloudStorageImport.
        /// </summary>
        public static bool IsCloudStorageImport(MigrationPlatformImport platform)
        {
            return platform == MigrationPlatformImport.GoogleCloudStorage ||
                   platform == MigrationPlatformImport.AzureStorage ||
                   platform == MigrationPlatformImport.AmazonStorage;
        }

        /// <summary>
        /// Counts both GoogleVault and GoogleApps, whereas PlatformHelper.IsGoogleImport counts
        /// GoogleApps only.
        /// </summary>
        public static bool IsGoogleImportPlatform(MigrationPlatformImport platform)
        {
            return platform == MigrationPlatformImport.GoogleVault ||
                   platform == MigrationPlatformImport.GoogleApps;
        }


        /// <summary>
        /// Unlike the import version, this includes HostedExchange and leaves out
        /// ExchangeOnlineArchive. So it is IsExchangeWSExportPlatform minus Exchange2007 and
        /// ExchangeOnlineArchive.
        /// </summary>
        public static bool IsExchangeWSExportVersionNewerThan2007(MigrationPlatformExport platform)
        {
            return platform == MigrationPlatformExport.Exchange2010 ||
                   platform == MigrationPlatformExport.Exchange2013 ||
                   platform == MigrationPlatformExport.Exchange2016 ||
                   platform == MigrationPlatformExport.Exchange2019 ||
                   platform == MigrationPlatformExport.HostedExchange ||
                   platform == MigrationPlatformExport.Office365;
        }

        public static bool IsExportPlatformExchange2007Plus(MigrationPlatformExport platform)
        {
            return platform == MigrationPlatformExport.Exchange2007 ||
                   platform == MigrationPlatformExport.Exchange2010 ||
                   platform == MigrationPlatformExport.Exchange2013 ||
                   platform == MigrationPlatformExport.Exchange2016 ||
                   platform == MigrationPlatformExport.Exchange2019;
        }

        /// <summary>
        /// Exchange2013, 2016 and 2019 only; HostedExchange and Office365 are not included.
        /// </summary>
        public static bool IsExportPlatformExchange2013Plus(MigrationPlatformExport platform)
        {
            return platform == MigrationPlatformExport.Exchange2013 ||
                   platform == MigrationPlatformExport.Exchange2016 ||
                   platform == MigrationPlatformExport.Exchange2019;
        }

        public static bool IsExportPlatformHostedExchangeAnd2007Plus(MigrationPlatformExport platform)
        {
            // The middle step of the export chain: Exchange 2007+ plus HostedExchange.
            return IsExportPlatformExchange2007Plus(platform) || platform == MigrationPlatformExport.HostedExchange;
        }

        public static bool IsExportPlatformHostedExchangeAndO365And2007Plus(MigrationPlatformExport platform)
        {
            // Adds Office365 to the previous set.
            return IsExportPlatformHostedExchangeAnd2007Plus(platform) ||
                   platform == MigrationPlatformExport.Office365;
        }

        public static bool IsExchangeWSExportPlatform(MigrationPlatformExport platform)
        {
            return IsExportPlatformHostedExchangeAndO365And2007Plus(platform) ||
                   platform == MigrationPlatformExport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// Only the Imap member qualifies.
        /// </summary>
        public static bool IsImapBasedExportPlatform(MigrationPlatformExport platform)
        {
            if (platform == MigrationPlatformExport.Imap )
            {
                return true;
            }

            return false;
        }
    }
}
