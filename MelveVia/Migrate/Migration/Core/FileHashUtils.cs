/*
 * Maps migration platforms to the file hash type used to compare files, with one mapping for the
 * export side and one for the import side. GetType switches on the export platform. Its fallback
 * asks the Exchange helper, giving EWSItemId for Exchange WS exports and Unknown otherwise.
 * GetImportType reads the import platform and, for Office365, two further settings.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class FileHashUtils
{
    public FileHashUtils()
    {
    }

    public static FileHashType GetType(MigrationPlatformExport platform)
    {
        return platform switch
        {
            MigrationPlatformExport.GoogleAppsMigration => FileHashType.MD5,
            MigrationPlatformExport.GoogleVault => FileHashType.MD5,
            MigrationPlatformExport.GoogleCloudStorage => FileHashType.MD5,
            MigrationPlatformExport.BackupGoogleCloudStorage => FileHashType.MD5,
            MigrationPlatformExport.Dropbox => FileHashType.Dropbox,
            MigrationPlatformExport.Box => FileHashType.SHA1,
            MigrationPlatformExport.AmazonStorage => FileHashType.SHA1,
            MigrationPlatformExport.BackupAmazonStorage => FileHashType.SHA1,
            _ => PlatformVersionHelper.IsExchangeWSExportPlatform(platform)
                ? FileHashType.EWSItemId
                : FileHashType.Unknown,
        };
    }

    public static FileHashType GetImportType(Configuration configuration)
    {
        var fileHashType = FileHashType.Unknown;

        switch (configuration.MigrationPlatformImport)
        {
            case MigrationPlatformImport.Office365:
            {
                // The SharePoint migration API takes precedence over modern EWS authentication.
                // Example: with both set, the result is MD5. With neither set, Office365 stays
                // Unknown.
                if (configuration.SharePointOnlineMigrationApi)
                {
                    fileHashType = FileHashType.MD5;
                }
                else if (configuration.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern)
                {
                    fileHashType = FileHashType.EWSItemId;
                }

                break;
            }
            case MigrationPlatformImport.GoogleApps:
            case MigrationPlatformImport.GoogleCloudStorage:
            {
                fileHashType = FileHashType.MD5;
                break;
            }
            case MigrationPlatformImport.AmazonStorage:
            {
                fileHashType = FileHashType.SHA1;
                break;
            }
            default:
            {
                fileHashType = FileHashType.Unknown;
                break;
            }
        }

        return fileHashType;
    }
}
