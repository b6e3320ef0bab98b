using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// MigrationReadiness ties this flag to a readiness setting key and its prefix; keep the
        /// key string unchanged or the readiness lookup no longer matches.
        /// </summary>
        [MigrationReadiness("Settings_CreateOffice365Group", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Create Office365 Group", "Source Platform Migration Settings", 190)]
        public bool CreateOffice365Group { get => bvg; set => bvg = value; }

        [MigrationReadiness("Settings_Office365GroupTimeoutCheck", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting()]
        [ReportingLayout("Provision O365 Groups Timeout Check", "Destination Platform Migration Settings", 226)]
        public int Office365GroupTimeoutCheck { get => bvh; set => bvh = value; }
        /// <summary>
        /// Teams direct migration flags carry no MigrationReadiness attribute, so they are reported
        /// under General Settings only.
        /// </summary>
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Migrate Teams to Teams", "General Settings", 190)]
        public bool TeamsDirectMigration { get => this.bvi; set => this.bvi = value; }
        /// <summary>
        /// Finalize and rehydrate steps are separate flags from TeamsDirectMigration; each is set
        /// on its own.
        /// </summary>
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Finalize Teams migration", "General Settings", 190)]
        public bool FinalizeTeamsDirectMigration { get => this.bvj; set => this.bvj = value; }
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Rehydrate Teams Private Chats", "General Settings", 190)]
        public bool RehydrateTeamsPrivateChats { get => this.bvk; set => this.bvk = value; }

        [MigrationReadiness("Settings_ExportTeamsPlanner", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Export Teams Planner", "Source Platform Migration Settings", 190)]
        public bool ExportTeamsPlanner { get => bvl; set => bvl = value; }

        [MigrationReadiness("Settings_ExportTeamsChannelTabs", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Export Team Channel Tabs", "Source Platform Migration Settings", 190)]
        public bool ExportTeamChannelTabs { get => bvm; set => bvm = value; }

        [MigrationReadiness("Settings_ExportMailboxRules", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Export Mail Box Rules", "Source Platform Migration Settings", 190)]
        public bool ExportMailboxRules { get => bvn; set => bvn = value; }

        [MigrationReadiness("Settings_TeamsApiLicensingModel", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Teams API Licensing Model", "Source Platform Migration Settings", 190)]
        public TeamsApiLicensingModelType TeamsApiLicensingModel { get => bvo; set => bvo = value; }

        /// <summary>
        /// Dummy settings drive generated test data for a dummy source. Each Min/Max pair is a
        /// range; keep Min not above Max, e.g. Min 10 and Max 50 allow any count from 10 to 50.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMinItems { get => bvp; set => bvp = value; }

        [DummyPlatformSetting()]
        public int DummyEmailMaxItems { get => bvq; set => bvq = value; }

        [DummyPlatformSetting()]
        public bool DummyEmailGenerateFolders { get => bvr; set => bvr = value; }

        /// <summary>
        /// Folder width and depth bounds apply only when DummyEmailGenerateFolders is true.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMinFolderWidth { get => bvs; set => bvs = value; }

        [DummyPlatformSetting()]
        public int DummyEmailMaxFolderWidth { get => bvt; set => bvt = value; }

        [DummyPlatformSetting()]
        public int DummyEmailMinFolderDepth { get => bvu; set => bvu = value; }

        [DummyPlatformSetting()]
        public int DummyEmailMaxFolderDepth { get => bvv; set => bvv = value; }

        /// <summary>
        /// The name marks this as a percentage, so values are meant to lie between 0 and 100.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMaxAttachmentsPercents { get => bvw; set => bvw = value; }

        [DummyPlatformSetting()]
        public int DummyEmailMaxAttachmentSize { get => bvx; set => bvx = value; }

        [DummyPlatformSetting()]
        public int DummyTasksMinItems { get => bvy; set => bvy = value; }

        [DummyPlatformSetting()]
        public int DummyTasksMaxItems { get => bvz; set => bvz = value; }

        [DummyPlatformSetting()]
        public int DummyContactsMinItems { get => bwa; set => bwa = value; }

        [DummyPlatformSetting()]
        public int DummyContactsMaxItems { get => bwb; set => bwb = value; }

        [DummyPlatformSetting()]
        public int DummyAppointmentsMinItems { get => bwc; set => bwc = value; }

        [DummyPlatformSetting()]
        public int DummyAppointmentsMaxItems { get => bwd; set => bwd = value; }

        [DummyPlatformSetting()]
        public int DummyAppointmentsMaxAttachmentsPercents { get => bwe; set => bwe = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsMinItems { get => bwf; set => bwf = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsMaxItems { get => bwg; set => bwg = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsMaxSize { get => bwh; set => bwh = value; }

        /// <summary>
        /// Document folder bounds apply only when DummyDocumentsGenerateFolders is true.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMinItems { get => bwi; set => bwi = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMaxItems { get => bwj; set => bwj = value; }

        [DummyPlatformSetting()]
        public bool DummyDocumentsGenerateFolders { get => bwk; set => bwk = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMaxFolderWidth { get => bwl; set => bwl = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMaxFolderDepth { get => bwm; set => bwm = value; }

        /// <summary>
        /// List of name/value pairs applied to generated documents; a null list and an empty list
        /// may be handled differently by readers.
        /// </summary>
        [DummyPlatformSetting()]
        public List<NameValueStringPair> DummyDocumentsAclUsers { get => bwn; set => bwn = value; }

        /// <summary>
        /// Read-only view that picks the compress flag of whichever cloud store is the import
        /// platform, so callers need not branch on the platform themselves. Setting a provider's
        /// flag has no effect here unless bnq names that provider.
        /// </summary>
        public bool CloudStorageCompressItems
        {
            get
            {
                // Only the three cloud-storage import platforms are mapped; any other value of
                // bnq, including a non-cloud destination, reads as false regardless of the
                // per-platform flags.
                switch (bnq)
                {
                    // Each case must return the Import flag, not the Export one: compression
                    // applies to objects written into cloud storage as the destination.
                    case MigrationPlatformImport.AzureStorage:
                        return this.AzureStorageCompressObjectsImport;
                    case MigrationPlatformImport.GoogleCloudStorage:
                        return this.GoogleCloudStorageCompressObjectsImport;
                    case MigrationPlatformImport.AmazonStorage:
                        return this.AmazonStorageCompressObjectsImport;
                    // Adding a new cloud storage platform to MigrationPlatformImport needs a case
                    // here, or its compress setting is silently ignored.
                    default:
                        return false;

                }
            }
        }
        [AzureStorageSettings()]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        public string AzureStorageDomainNameImport { get => bwo; set => bwo = value; }

        /// <summary>
        /// ExcludeFromChangeCapture keeps account and container names out of change tracking, as on
        /// the other identifying fields in this file.
        /// </summary>
        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Account Name", "Destination Platform Server Settings", 87)]
        public string AzureStorageAccountNameImport { get => bwp; set => bwp = value; }

        /// <summary>
        /// Encrypt and Sanitize mark this key for encrypted storage and for removal from output; do
        /// not add a ReportingLayout to it, as the other secret fields here carry none.
        /// </summary>
        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageAccountKeyImport { get => bwq; set => bwq = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Container Name", "Destination Platform Server Settings", 88)]
        public string AzureStorageContainerNameImport { get => bwr; set => bwr = value; }

        [AzureStorageSettings()]
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
        public long AzureStorageMaxFileSizeImport { get => bws; set => bws = value; }

        [AzureStorageSettings()]
        public bool AzureStorageUseObjectCachingImport { get => bwt; set => bwt = value; }

        [AzureStorageSettings()]
        [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
        public bool AzureStorageCompressObjectsImport { get => bwu; set => bwu = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageEncryptionKeyUrlImport { get => bwv; set => bwv = value; }

        /// <summary>
        /// Client id and secret are both marked Encrypt and Sanitize; keep the pair consistent so
        /// neither half is stored or shown in plain form.
        /// </summary>
        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientIdImport { get => bww; set => bww = value; }

        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientSecretImport { get => bwx; set => bwx = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageTenantIdImport { get => bwy; set => bwy = value; }

        [AzureStorageSettings()]
        public AzureEnvironment AzureStorageEnvironmentImport { get => bwz; set => bwz = value; }

        /// <summary>
        /// PersistedFile marks the value as a path to a file kept with the job; the path is
        /// sanitized but not encrypted, while the key material itself stays in the file.
        /// </summary>
        [AzureStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Encryption Key File Path", "Destination Platform Migration Settings", 92)]
        public string AzureCloudStorageEncryptionKeyPathImport { get => bxa; set => bxa = value; }


        //export

        [AzureStorageSettings()]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
        public string AzureStorageDomainNameExport { get => bxb; set => bxb = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Account Name", "Source Platform Server Settings", 87)]
        public string AzureStorageAccountNameExport { get => bxc; set => bxc = value; }

        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageAccountKeyExport { get => bxd; set => bxd = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Container Name", "Source Platform Server Settings", 88)]
        public string AzureStorageContainerNameExport { get => bxe; set => bxe = value; }

        /// <summary>
        /// Page size only applies when listing objects on export; no import counterpart exists.
        /// </summary>
        [AzureStorageSettings()]
        [ReportingLayout("List Objects Page Size", "Source Platform Server Settings", 89)]
        public int AzureStorageExportPageSize { get => bxf; set => bxf = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageEncryptionKeyUrlExport { get => bxg; set => bxg = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageTenantIdExport { get => bxh; set => bxh = value; }

        [AzureStorageSettings()]
        public AzureEnvironment AzureStorageEnvironmentExport { get => bxi; set => bxi = value; }

        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientIdExport { get => bxj; set => bxj = value; }

        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientSecretExport { get => bxk; set => bxk = value; }

        [AzureStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Decryption Key File Path", "Source Platform Server Settings", 90)]
        public string AzureCloudStorageDecryptionKeyPathExport { get => bxl; set => bxl = value; }

        //googlecloudstorage
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        public string GoogleCloudStorageDomainNameImport { get => bxm; set => bxm = value; }

        [GoogleCloudStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Service Account Email Address", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStorageServiceAccountEmailImport { get => bxn; set => bxn = value; }

        /// <summary>
        /// Private key path and JSON key path are separate fields; which one is read depends on
        /// GoogleCloudStorageAuthenticationMethodImport.
        /// </summary>
        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Private Key Path", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStoragePrivateKeyPathImport { get => bxo; set => bxo = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("JSON Key Path", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStorageJsonKeyPathImport { get => bxp; set => bxp = value; }

        /// <summary>
        /// This import setting is filed under "Source Platform Server Settings" while its
        /// neighbours use Destination; the group name decides where it appears in reports.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Google Authentication Method", "Source Platform Server Settings", 88)]
        public GoogleAuthenticationMethod GoogleCloudStorageAuthenticationMethodImport { get => bxq; set => bxq = value; }

        [GoogleCloudStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Bucket Name", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStorageBucketNameImport { get => bxr; set => bxr = value; }

        /// <summary>
        /// Max file size is a long, so values above int range are accepted here, unlike the int
        /// page sizes.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
        public long GoogleCloudStorageMaxFileSizeImport { get => bxs; set => bxs = value; }

        [GoogleCloudStorageSettings()]
        public bool GoogleCloudStorageUseObjectCachingImport { get => bxt; set => bxt = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
        public bool GoogleCloudStorageCompressObjectsImport { get => bxu; set => bxu = value; }

        [GoogleCloudStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("KMS Key Full Name", "Destination Platform Migration Settings", 92)]
        public string GoogleCloudStorageKMSKeyFullNameImport { get => bxv; set => bxv = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Encryption Key File Path", "Destination Platform Migration Settings", 93)]
        public string GoogleCloudStorageEncryptionKeyPathImport { get => bxw; set => bxw = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
        public string GoogleCloudStorageDomainNameExport { get => bxx; set => bxx = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Service Account Email Address", "Source Platform Server Settings", 87)]
        [ExcludeFromChangeCapture()]
        public string GoogleCloudStorageServiceAccountEmailExport { get => bxy; set => bxy = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Private Key Path", "Source Platform Server Settings", 88)]
        public string GoogleCloudStoragePrivateKeyPathExport { get => bxz; set => bxz = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("JSON Key Path", "Source Platform Server Settings", 88)]
        public string GoogleCloudStorageJsonKeyPathExport { get => bya; set => bya = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Google Authentication Method", "Source Platform Server Settings", 88)]
        public GoogleAuthenticationMethod GoogleCloudStorageAuthenticationMethodExport { get => byb; set => byb = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Bucket Name", "Source Platform Server Settings", 89)]
        [ExcludeFromChangeCapture()]
        public string GoogleCloudStorageBucketNameExport { get => byc; set => byc = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("List Objects Page Size", "Source Platform Migration Settings", 90)]
        public int GoogleCloudStorageExportPageSize { get => byd; set => byd = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Decryption Key File Path", "Source Platform Migration Settings", 91)]
        public string GoogleCloudStorageDecryptionKeyPathExport { get => bye; set => bye = value; }

        //google takeout 
        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Bucket Prefix Export", "Source Platform Migration Settings", 92)]
        [ExcludeFromChangeCapture()]
        public string GoogleTakeoutBucketPrefixExport { get => byf; set => byf = value; }

        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Temporary Local Storage Export", "Source Platform Migration Settings", 93)]
        [ExcludeFromChangeCapture()]
        public string GoogleTakeoutTemporaryLocalStorageExport { get => byg; set => byg = value; }

        /// <summary>
        /// Names of the mbox files taken from a Takeout export; a null list and an empty list may
        /// be read differently by consumers.
        /// </summary>
        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Included MBox Files Export", "Source Platform Migration Settings", 94)]
        public List<string> GoogleTakeoutIncludedMboxFiles { get => byh; set => byh = value; }

        /// <summary>
        /// When true, the quarantine mbox is processed whether or not it appears in
        /// GoogleTakeoutIncludedMboxFiles.
        /// </summary>
        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Process Quarantine Mbox Export", "Source Platform Migration Settings", 95)]
        public bool GoogleTakeoutAlwaysProcessQuarantineMbox { get => byi; set => byi = value; }

        //Amazon
        [AmazonStorageSettings()]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        public string AmazonStorageDomainNameImport { get => byj; set => byj = value; }

        /// <summary>
        /// Access and secret keys must both be set together; each is encrypted at rest and
        /// sanitized from output.
        /// </summary>
        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageAccessKeyImport { get => byk; set => byk = value; }

        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageSecretKeyImport { get => byl; set => byl = value; }

        [AmazonStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Bucket Name", "Destination Platform Server Settings", 87)]
        public string AmazonStorageBucketNameImport { get => bym; set => bym = value; }
    }
}
