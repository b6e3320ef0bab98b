/*
 * Answers yes/no questions about the running process and about the configured platforms, so
 * callers can decide which migration steps to run. Most methods test a MigrationPlatformExport
 * value (the source side, per the shortcut rule below) or a MigrationPlatformImport value (the
 * target side) against a fixed set of enum members. The rest combine those platform tests with
 * flags read from a Configuration and a UserConfiguration. The only shared state is the static
 * logger, and only ShouldInitialiseSharePoint writes to it. ShouldMigrateVersions and
 * ShouldMigrateVersionsBatch apply the same platform-and-flag test, and the batch form also rules
 * out folders.
 */
using System;
using System.Linq;
using MelveVia.Migrate.Common;
using NLog;
using NLog.LayoutRenderers;

namespace MelveVia.Migrate.Migration.Core
{
    public static class PlatformHelper
    {
        /// <summary>
        /// Named logger; its single use is the debug message in ShouldInitialiseSharePoint.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("ExchangeLogger");
     
        /// <summary>
        /// Reports the bitness of the current process, not of the operating system: a 32-bit
        /// process on 64-bit Windows has a pointer size of 4 and returns false here.
        /// </summary>
        public static bool ExecutingAs64Bit()
        {
            return IntPtr.Size == 8;
        } 
        
        /// <summary>
        /// The counterpart of ExecutingAs64Bit; on the usual platforms exactly one of the two is
        /// true.
        /// </summary>
        public static bool ExecutingAs32Bit()
        {
            return IntPtr.Size == 4;
        }
        /// <summary>
        /// Only these two targets count; Exchange on-premises import values return false.
        /// </summary>
        public static bool IsOffice365ExchangeOnlineArchiveImport(MigrationPlatformImport migrationPlatformImport)
        {
            return migrationPlatformImport == MigrationPlatformImport.Office365 ||
                   migrationPlatformImport == MigrationPlatformImport.ExchangeOnlineArchive;
        }

        public static bool IsOffice365ExchangeOnlineArchiveExport(MigrationPlatformExport migrationPlatformExport)
        {
            return migrationPlatformExport == MigrationPlatformExport.Office365 ||
                   migrationPlatformExport == MigrationPlatformExport.ExchangeOnlineArchive;
        }

        /// <summary>
        /// Declared as an extension method, so it can also be called as
        /// importPlatform.IsGoogleImport(). Only GoogleApps counts: a GoogleVault target returns
        /// false here, unlike PlatformVersionHelper.IsGoogleImportPlatform.
        /// </summary>
        public static bool IsGoogleImport(this MigrationPlatformImport importPlatform)
        {
            return importPlatform == MigrationPlatformImport.GoogleApps;
        }

        /// <summary>
        /// Only GoogleAppsMigration counts. Unlike IsGoogleImport, this is not an extension method.
        /// </summary>
        public static bool IsGoogleExport(MigrationPlatformExport exportPlatform)
        {
            return exportPlatform == MigrationPlatformExport.GoogleAppsMigration;
        }
        /// <summary>
        /// The result is exactly configuration.IsExchangeWsImport(); no other setting is consulted.
        /// </summary>
        public static bool DocumentForwardSlashNotSupported(Configuration configuration)
        {
            return configuration.IsExchangeWsImport();
        }
        /// <summary>
        /// Returns false for every MIME type other than the shortcut type, so only shortcut files
        /// can be rejected. The deprovisioning check runs before the platform allow-list and
        /// overrides it. Example: GoogleAppsMigration to AzureStorage returns false (supported),
        /// but the same pair in deprovisioning mode returns true; Box to Office365 returns true.
        /// </summary>
        public static bool ShortcutFileMigrationNotSupported(string mimeType, Configuration configuration)
        {
            if (mimeType != MimeTypes.MimeTypeShortcut)
            {
                return false;
            }

            // Deprovisioning rejects shortcuts for every platform pair, so this test must stay
            // ahead of the allow-list below.
            if (configuration.IsDeprovisioningMode)
            {
                return true;
            }

            //Shortcut migration from Google Apps to Google Cloud storage is supported
            if (configuration.MigrationPlatform ==
                MigrationPlatformExport.GoogleAppsMigration)
            {
                // These four targets are allowed only when the source is GoogleAppsMigration; any
                // other target, or any other source, falls through to true.
                if (configuration.MigrationPlatformImport ==
                    MigrationPlatformImport.GoogleCloudStorage ||
                    configuration.MigrationPlatformImport ==
                    MigrationPlatformImport.AzureStorage ||
                    configuration.MigrationPlatformImport ==
                    MigrationPlatformImport.AmazonStorage ||
                    configuration.MigrationPlatformImport ==
                    MigrationPlatformImport.Office365)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A GoogleVault target is the only one that blocks resource migration.
        /// </summary>
        public static bool IsResourceMigrationAllowed(MigrationPlatformImport migrationPlatformImport)
        {
            return migrationPlatformImport != MigrationPlatformImport.GoogleVault;
        }

        /// <summary>
        /// Includes the Backup variants for Google Cloud Storage and Amazon but has no Azure backup
        /// member; the import-side check has no backup variants at all.
        /// </summary>
        public static bool IsCloudStorageExport(MigrationPlatformExport exportPlatform)
        {
            return exportPlatform == MigrationPlatformExport.AzureStorage ||
                   exportPlatform == MigrationPlatformExport.GoogleCloudStorage ||
                   exportPlatform == MigrationPlatformExport.BackupGoogleCloudStorage ||
                   exportPlatform == MigrationPlatformExport.AmazonStorage ||
                   exportPlatform == MigrationPlatformExport.BackupAmazonStorage;
        }

        /// <summary>
        /// Tests the same three members as PlatformVersionHelper.IsCloudStorageImport, so a change
        /// to one list needs the same change in the other.
        /// </summary>
        public static bool IsCloudStorageImport(MigrationPlatformImport importPlatform)
        {
            return importPlatform == MigrationPlatformImport.AzureStorage ||
                   importPlatform == MigrationPlatformImport.GoogleCloudStorage ||
                   importPlatform == MigrationPlatformImport.AmazonStorage;
        }

        public static bool IsGoogleVaultExport(MigrationPlatformExport exportPlatform)
        {
            return exportPlatform == MigrationPlatformExport.GoogleVault;
        }

        /// <summary>
        /// An extension method; the parameter is named exportPlatform but holds an import value.
        /// </summary>
        public static bool IsGoogleVaultImport(this MigrationPlatformImport exportPlatform)
        {
            return exportPlatform == MigrationPlatformImport.GoogleVault;
        }

        /// <summary>
        /// Sets both out values before any return, so callers can read them on every path. A group
        /// (MicrosoftTeam or UnifiedGroup object type) is rejected if it has no URL, or if it has
        /// no document, channel or ONE_DRIVE user work. Any group that passes those checks returns
        /// true, because isGroupSharePointSite is in the final OR. Example: a UnifiedGroup with a
        /// non-empty URL and ProcessDocuments false, without channel work, returns false; the same
        /// group with ProcessDocuments true returns true whatever the source platform is.
        /// </summary>
        public static bool ShouldInitialiseSharePoint(Configuration configuration, UserConfiguration user,
            string unifiedGroupMicrosoftTeamUrl,
         out bool isSitesMigration, out bool isGroupSharePointSite)
        {
            isSitesMigration =
                (configuration.MigrationPlatform.Equals(MigrationPlatformExport.FileSystem) ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.Dropbox) ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.Box) ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.Office365) ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleAppsMigration) ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.AzureStorage) ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleCloudStorage) ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleTakeout)  ||
                    configuration.MigrationPlatform.Equals(MigrationPlatformExport.AmazonStorage) ||
                    configuration.IsSharePointOnPremise(true)) && user.ObjectType == UserType.TeamSite && user.ProcessDocuments;

           // Unlike isSitesMigration, this list adds GoogleVault and DummyPlatform and does not
           // require a TeamSite object type; both still require ProcessDocuments.
           var processDocuments= (configuration.MigrationPlatform.Equals(MigrationPlatformExport.FileSystem) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.Dropbox) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.AzureStorage) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleCloudStorage) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.AmazonStorage) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleVault) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.Box) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.Office365) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleAppsMigration) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleTakeout) ||
                                  configuration.MigrationPlatform.Equals(MigrationPlatformExport.DummyPlatform) ||
                                  configuration.IsSharePointOnPremise(true)) && user.ProcessDocuments;

            // Reads ExportObjectType, the source-side type, whereas every other check here reads
            // ObjectType. Channel messages count only when exported as EmailDocument or Document.
            var isChannelMigration = user.ExportObjectType.Equals(UserType.MicrosoftTeam) && user.ProcessChannels &&
                               (configuration.ExportChannelMessageType.Equals(ExportChatMessage.EmailDocument) || configuration.ExportChannelMessageType.Equals(ExportChatMessage.Document));
            
            // True for a plain User target whose DocumentsMigrationType is ONE_DRIVE, regardless
            // of platform.
            var isGoogleKeep = configuration.DocumentsMigrationType == DocumentMigrationType.ONE_DRIVE &&
                               user.ObjectType == UserType.User;
            isGroupSharePointSite = user.ObjectType == UserType.MicrosoftTeam || user.ObjectType == UserType.UnifiedGroup;

            // A null or empty URL is enough to reject a group, even when it has documents or
            // channels to process.
            if (string.IsNullOrEmpty(unifiedGroupMicrosoftTeamUrl) && isGroupSharePointSite)
            {
                Logger.Debug("Microsoft Group SharePoint Site was then ignored and will not be' migrated");
                return false;
            }

            // For a group, isSitesMigration and processDocuments both depend on ProcessDocuments,
            // so they are already false at this point, and nothing is left to initialise.
            if (isGroupSharePointSite && !user.ProcessDocuments && !isGoogleKeep && !isChannelMigration)
            {
                return false;
            }

            // Other object types always return false. For the five listed types, any single work
            // flag is enough.
            return (user.ObjectType == UserType.User ||
                    user.ObjectType == UserType.TeamSite ||
                    user.ObjectType == UserType.TeamDrive ||
                    user.ObjectType == UserType.MicrosoftTeam ||
                    user.ObjectType == UserType.UnifiedGroup) &&
                    (isSitesMigration || processDocuments || isGoogleKeep||isGroupSharePointSite || isChannelMigration);
        }
        
        /// <summary>
        /// The same condition as IsVersionMigrationEnabled, with folders excluded; the two
        /// expressions are written out separately, so keep them in step.
        /// </summary>
        public static bool ShouldMigrateVersionsBatch(Configuration configuration, bool isFolder)
        {
            return !isFolder && configuration.SharePointOnlineMigrationApi &&
                           configuration.PreviousDocumentVersionsEnabled && (
                               (configuration.MigrationPlatform == MigrationPlatformExport.Office365 &&
                                configuration.MigrationPlatformImport == MigrationPlatformImport.Office365 && !configuration.SharePointOnlineMigrationApiExport) ||
                               (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration &&
                                configuration.MigrationPlatformImport == MigrationPlatformImport.Office365));
        }
        
        /// <summary>
        /// A public pass-through to the private check.
        /// </summary>
        public static bool ShouldMigrateVersions(Configuration configuration)
        {
            return IsVersionMigrationEnabled(configuration);
        }

        /// <summary>
        /// Counts the configured users with ProcessUser set whose ImportName matches this user's
        /// ImportName, ignoring case, and requires more than one. Example: processed entries
        /// "Sales" and "sales" give a count of 2, which is true when IsMultipleSourceAllowed is
        /// set. Two null ImportNames also match each other under string.Equals.
        /// </summary>
        public static bool IsMultipleSourceMigration(Configuration configuration, UserConfiguration user)
        {
            return  configuration.IsMultipleSourceAllowed &&
                    configuration.UserConfigurations.Count(c =>
                        string.Equals(c.ImportName, user.ImportName, StringComparison.OrdinalIgnoreCase) &&
                        c.ProcessUser) > 1;
        }

        /// <summary>
        /// Requires Office365 on both sides and the ExchangeWsDelegates flag; every other pair
        /// returns false.
        /// </summary>
        public static bool ShouldMigrateDelegates(Configuration configuration)
        {
            return configuration.MigrationPlatform == MigrationPlatformExport.Office365 &&
                           configuration.MigrationPlatformImport == MigrationPlatformImport.Office365 &&
                           configuration.ExchangeWsDelegates;
        }

        /// <summary>
        /// Both SharePoint flags must be on. In addition, the pair must be either Office365 to
        /// Office365 with SharePointOnlineMigrationApiExport off, or GoogleAppsMigration to
        /// Office365.
        /// </summary>
        private static bool IsVersionMigrationEnabled(Configuration configuration)
        {
            return configuration.SharePointOnlineMigrationApi &&
                   configuration.PreviousDocumentVersionsEnabled && (
                       (configuration.MigrationPlatform == MigrationPlatformExport.Office365 &&
                        configuration.MigrationPlatformImport == MigrationPlatformImport.Office365 && !configuration.SharePointOnlineMigrationApiExport) ||
                       (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration &&
                        configuration.MigrationPlatformImport == MigrationPlatformImport.Office365));
        }
      
        /// <summary>
        /// Only Mail, Document and LinkParser are accepted; every other message type is rejected.
        /// </summary>
        public static bool IsFailedItemTypeSupported(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Mail:
                case MessageType.Document:
                case MessageType.LinkParser:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The switch has no default case, so unlisted members, such as the cloud storage sources,
        /// Imap, FileSystem and GoogleVault, fall through to false.
        /// </summary>
        public static bool IsFailedItemPlatformSupported(MigrationPlatformExport exportPlatform)
        {
            switch (exportPlatform)
            {
                case MigrationPlatformExport.GoogleAppsMigration:
                case MigrationPlatformExport.Pst:
                case MigrationPlatformExport.Exchange2000:
                case MigrationPlatformExport.Exchange2003:
                case MigrationPlatformExport.Exchange2007:
                case MigrationPlatformExport.Exchange2010:
                case MigrationPlatformExport.Exchange2013:
                case MigrationPlatformExport.Exchange2016:
                case MigrationPlatformExport.Exchange2019:
                case MigrationPlatformExport.ExchangeOnlineArchive:
                case MigrationPlatformExport.Office365:
                case MigrationPlatformExport.Zimbra:
                case MigrationPlatformExport.Box:
                case MigrationPlatformExport.Dropbox:
                case MigrationPlatformExport.SharePoint2013:
                case MigrationPlatformExport.SharePoint2016:
                case MigrationPlatformExport.SharePoint2019:
                case MigrationPlatformExport.HostedExchange:
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Uses IsGoogleImport, so a GoogleVault target does not count. All three conditions must
        /// hold: a UnifiedGroup source, a GoogleApps target and a Group target type.
        /// </summary>
        public static bool IsMicrosoftGroupToGoogleGroup(MigrationPlatformImport migrationPlatformImport,
            UserType userConfigurationExportObjectType, UserType userConfigurationObjectType) =>
            userConfigurationExportObjectType == UserType.UnifiedGroup && IsGoogleImport(migrationPlatformImport) &&
            userConfigurationObjectType == UserType.Group;

        /// <summary>
        /// An extension method on the export enum that covers only the three numbered SharePoint
        /// versions.
        /// </summary>
        public static bool IsSharePointOnPremise(this MigrationPlatformExport migrationPlatformExport)
        {
            return migrationPlatformExport == MigrationPlatformExport.SharePoint2013 ||
                   migrationPlatformExport == MigrationPlatformExport.SharePoint2016 ||
                   migrationPlatformExport == MigrationPlatformExport.SharePoint2019 ;
        }
    }
}
