/*
 * Declares part of the migration Configuration as a flat set of read/write properties, each
 * wrapping one backing field and tagged with attributes that group it by platform (Office 365
 * group and Teams options, the dummy platform, Azure, Google Cloud Storage, Google Takeout and
 * Amazon storage). Many properties also carry a reporting label, a section and a number. Paired
 * Import and Export properties hold the settings for the same provider, and their reporting
 * sections mostly follow a Destination and Source split. The only computed member,
 * CloudStorageCompressItems, switches on bnq and returns the compress flag of the cloud storage
 * import platform it names. Every setter stores exactly what it receives, with no validation or
 * conversion.
 */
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
        /// Boolean flag tagged for migration readiness under the Office groups prefix and marked
        /// both GlobalSetting and Office365Group; the attribute arguments are only keys and labels,
        /// and the accessors just copy the backing field.
        /// </summary>
        [MigrationReadiness("Settings_CreateOffice365Group", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Create Office365 Group", "Source Platform Migration Settings", 190)]
        public bool CreateOffice365Group { get => _createOffice365Group; set => _createOffice365Group = value; }

        /// <summary>
        /// Shares the Office groups readiness prefix with its neighbours but is tagged
        /// ExchangeWsSetting instead of GlobalSetting and Office365Group, and reports under a
        /// destination section. The setter accepts any int, including zero or negative values.
        /// </summary>
        [MigrationReadiness("Settings_Office365GroupTimeoutCheck", "Settings_Prefix_Office_Groups")]
        [ExchangeWsSetting()]
        [ReportingLayout("Provision O365 Groups Timeout Check", "Destination Platform Migration Settings", 226)]
        public int Office365GroupTimeoutCheck { get => _office365GroupTimeoutCheck; set => _office365GroupTimeoutCheck = value; }
        /// <summary>
        /// This and the next two Teams flags carry no MigrationReadiness attribute; they are tagged
        /// only as global Office365Group settings and reported under General Settings.
        /// </summary>
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Migrate Teams to Teams", "General Settings", 190)]
        public bool TeamsDirectMigration { get => this._teamsDirectMigration; set => this._teamsDirectMigration = value; }
        /// <summary>
        /// Same attribute set as TeamsDirectMigration, but a separate field, so nothing here ties
        /// its value to that flag.
        /// </summary>
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Finalize Teams migration", "General Settings", 190)]
        public bool FinalizeTeamsDirectMigration { get => this._finalizeTeamsDirectMigration; set => this._finalizeTeamsDirectMigration = value; }
        /// <summary>
        /// Third flag in the General Settings group, stored as given like the two above it.
        /// </summary>
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Rehydrate Teams Private Chats", "General Settings", 190)]
        public bool RehydrateTeamsPrivateChats { get => this._rehydrateTeamsPrivateChats; set => this._rehydrateTeamsPrivateChats = value; }

        /// <summary>
        /// The Planner, channel tab and mailbox rule export flags share one pattern: a readiness
        /// key, the Office groups prefix, global and Office365Group tags, and a Source Platform
        /// reporting section.
        /// </summary>
        [MigrationReadiness("Settings_ExportTeamsPlanner", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Export Teams Planner", "Source Platform Migration Settings", 190)]
        public bool ExportTeamsPlanner { get => _exportTeamsPlanner; set => _exportTeamsPlanner = value; }

        /// <summary>
        /// The readiness key spells Teams with an s while the property name does not, so any string
        /// match between the two must use each spelling exactly as written.
        /// </summary>
        [MigrationReadiness("Settings_ExportTeamsChannelTabs", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Export Team Channel Tabs", "Source Platform Migration Settings", 190)]
        public bool ExportTeamChannelTabs { get => _exportTeamChannelTabs; set => _exportTeamChannelTabs = value; }

        /// <summary>
        /// Sits with the Office group settings and uses that readiness prefix, yet stores only a
        /// boolean for mailbox rule export.
        /// </summary>
        [MigrationReadiness("Settings_ExportMailboxRules", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Export Mail Box Rules", "Source Platform Migration Settings", 190)]
        public bool ExportMailboxRules { get => _exportMailboxRules; set => _exportMailboxRules = value; }

        /// <summary>
        /// Holds an enum rather than a boolean; as with any C# enum, the setter stores any value of
        /// the type, including ones that are not named members of TeamsApiLicensingModelType.
        /// </summary>
        [MigrationReadiness("Settings_TeamsApiLicensingModel", "Settings_Prefix_Office_Groups")]
        [GlobalSetting()]
        [Office365Group()]
        [ReportingLayout("Teams API Licensing Model", "Source Platform Migration Settings", 190)]
        public TeamsApiLicensingModelType TeamsApiLicensingModel { get => _teamsApiLicensingModel; set => _teamsApiLicensingModel = value; }

        /// <summary>
        /// The Dummy properties carry only DummyPlatformSetting and no ReportingLayout; most come
        /// as Min and Max pairs per item type, each half stored in its own field.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMinItems { get => _dummyEmailMinItems; set => _dummyEmailMinItems = value; }

        /// <summary>
        /// The setter does not compare this with DummyEmailMinItems, so a maximum below the
        /// minimum, such as Min 50 and Max 10, is stored unchanged.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMaxItems { get => _dummyEmailMaxItems; set => _dummyEmailMaxItems = value; }

        /// <summary>
        /// Boolean folder switch for email; the folder width and depth pairs below are stored as
        /// separate values beside it.
        /// </summary>
        [DummyPlatformSetting()]
        public bool DummyEmailGenerateFolders { get => _dummyEmailGenerateFolders; set => _dummyEmailGenerateFolders = value; }

        /// <summary>
        /// Email folders get Min and Max pairs for both width and depth, whereas the document
        /// folders further down have only maximum width and depth properties.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMinFolderWidth { get => _dummyEmailMinFolderWidth; set => _dummyEmailMinFolderWidth = value; }

        [DummyPlatformSetting()]
        public int DummyEmailMaxFolderWidth { get => _dummyEmailMaxFolderWidth; set => _dummyEmailMaxFolderWidth = value; }

        /// <summary>
        /// Depth pair, held as two independent ints like the width pair above.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMinFolderDepth { get => _dummyEmailMinFolderDepth; set => _dummyEmailMinFolderDepth = value; }

        [DummyPlatformSetting()]
        public int DummyEmailMaxFolderDepth { get => _dummyEmailMaxFolderDepth; set => _dummyEmailMaxFolderDepth = value; }

        /// <summary>
        /// A plain int despite the percent wording; no 0 to 100 range is applied by the setter, so
        /// a value such as 150 is stored unchanged.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMaxAttachmentsPercents { get => _dummyEmailMaxAttachmentsPercents; set => _dummyEmailMaxAttachmentsPercents = value; }

        /// <summary>
        /// An int, unlike the cloud storage MaxFileSize properties, which are long; no unit is
        /// fixed by this code.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyEmailMaxAttachmentSize { get => _dummyEmailMaxAttachmentSize; set => _dummyEmailMaxAttachmentSize = value; }

        /// <summary>
        /// Tasks, contacts and appointments each have only a Min and Max item count pair, with no
        /// folder settings.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyTasksMinItems { get => _dummyTasksMinItems; set => _dummyTasksMinItems = value; }

        [DummyPlatformSetting()]
        public int DummyTasksMaxItems { get => _dummyTasksMaxItems; set => _dummyTasksMaxItems = value; }

        [DummyPlatformSetting()]
        public int DummyContactsMinItems { get => _dummyContactsMinItems; set => _dummyContactsMinItems = value; }

        [DummyPlatformSetting()]
        public int DummyContactsMaxItems { get => _dummyContactsMaxItems; set => _dummyContactsMaxItems = value; }

        [DummyPlatformSetting()]
        public int DummyAppointmentsMinItems { get => _dummyAppointmentsMinItems; set => _dummyAppointmentsMinItems = value; }

        [DummyPlatformSetting()]
        public int DummyAppointmentsMaxItems { get => _dummyAppointmentsMaxItems; set => _dummyAppointmentsMaxItems = value; }

        /// <summary>
        /// Appointments get a percent-style attachment limit like email but no attachment size of
        /// their own.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyAppointmentsMaxAttachmentsPercents { get => _dummyAppointmentsMaxAttachmentsPercents; set => _dummyAppointmentsMaxAttachmentsPercents = value; }

        /// <summary>
        /// Documents have a count pair, a size limit, a folder count pair, a folder switch, maximum
        /// folder width and depth, and an ACL user list.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyDocumentsMinItems { get => _dummyDocumentsMinItems; set => _dummyDocumentsMinItems = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsMaxItems { get => _dummyDocumentsMaxItems; set => _dummyDocumentsMaxItems = value; }

        /// <summary>
        /// Int size limit for documents, the same type as DummyEmailMaxAttachmentSize.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyDocumentsMaxSize { get => _dummyDocumentsMaxSize; set => _dummyDocumentsMaxSize = value; }

        /// <summary>
        /// Folder count pair for documents, kept apart from the document count pair above.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMinItems { get => _dummyDocumentsFoldersMinItems; set => _dummyDocumentsFoldersMinItems = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMaxItems { get => _dummyDocumentsFoldersMaxItems; set => _dummyDocumentsFoldersMaxItems = value; }

        [DummyPlatformSetting()]
        public bool DummyDocumentsGenerateFolders { get => _dummyDocumentsGenerateFolders; set => _dummyDocumentsGenerateFolders = value; }

        /// <summary>
        /// Only a maximum width exists for document folders; no minimum-width counterpart is
        /// declared.
        /// </summary>
        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMaxFolderWidth { get => _dummyDocumentsFoldersMaxFolderWidth; set => _dummyDocumentsFoldersMaxFolderWidth = value; }

        [DummyPlatformSetting()]
        public int DummyDocumentsFoldersMaxFolderDepth { get => _dummyDocumentsFoldersMaxFolderDepth; set => _dummyDocumentsFoldersMaxFolderDepth = value; }

        /// <summary>
        /// The getter returns the stored list itself rather than a copy, so callers that add to it
        /// change this Configuration's list; a null assigned through the setter is stored as is.
        /// </summary>
        [DummyPlatformSetting()]
        public List<NameValueStringPair> DummyDocumentsAclUsers { get => _dummyDocumentsAclUsers; set => _dummyDocumentsAclUsers = value; }

        /// <summary>
        /// Computed on every read from bnq, so callers get the compress flag of whichever cloud
        /// storage import platform is selected without checking the provider themselves. It has no
        /// setter and no attributes; to change its result, set bnq or that provider's own
        /// CompressObjectsImport flag.
        /// </summary>
        public bool CloudStorageCompressItems
        {
            get
            {
                // bnq is matched against MigrationPlatformImport cases and read afresh on each
                // access, so the result follows any later change to it.
                switch (bnq)
                {
                    // Example: with bnq set to AzureStorage and AzureStorageCompressObjectsImport
                    // true, the result is true even if the Google and Amazon compress flags are
                    // false.
                    case MigrationPlatformImport.AzureStorage:
                        return this.AzureStorageCompressObjectsImport;
                    case MigrationPlatformImport.GoogleCloudStorage:
                        return this.GoogleCloudStorageCompressObjectsImport;
                    // Amazon import reads its own compress flag in the same way.
                    case MigrationPlatformImport.AmazonStorage:
                        return this.AmazonStorageCompressObjectsImport;
                    // Any other import platform yields false whatever the three provider flags
                    // hold.
                    default:
                        return false;

                }
            }
        }
        /// <summary>
        /// Azure import settings start here; these Import properties report under Destination
        /// Platform sections, and their Export twins under Source Platform sections.
        /// </summary>
        [AzureStorageSettings()]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        public string AzureStorageDomainNameImport { get => _azureStorageDomainNameImport; set => _azureStorageDomainNameImport = value; }

        /// <summary>
        /// Account name, container name, key URL and tenant ID carry ExcludeFromChangeCapture,
        /// while the domain name and the size and flag settings do not.
        /// </summary>
        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Account Name", "Destination Platform Server Settings", 87)]
        public string AzureStorageAccountNameImport { get => _azureStorageAccountNameImport; set => _azureStorageAccountNameImport = value; }

        /// <summary>
        /// Flagged Encrypt and Sanitize on its settings attribute and given no ReportingLayout, the
        /// same treatment as the client ID and secret below.
        /// </summary>
        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageAccountKeyImport { get => _azureStorageAccountKeyImport; set => _azureStorageAccountKeyImport = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Container Name", "Destination Platform Server Settings", 88)]
        public string AzureStorageContainerNameImport { get => _azureStorageContainerNameImport; set => _azureStorageContainerNameImport = value; }

        /// <summary>
        /// A long rather than an int, so sizes above int.MaxValue (2147483647) can be stored.
        /// </summary>
        [AzureStorageSettings()]
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
        public long AzureStorageMaxFileSizeImport { get => _azureStorageMaxFileSizeImport; set => _azureStorageMaxFileSizeImport = value; }

        /// <summary>
        /// Caching flag with no reporting layout, unlike the compress flag below it.
        /// </summary>
        [AzureStorageSettings()]
        public bool AzureStorageUseObjectCachingImport { get => _azureStorageUseObjectCachingImport; set => _azureStorageUseObjectCachingImport = value; }

        /// <summary>
        /// One of the three flags CloudStorageCompressItems returns; it is read there when bnq is
        /// AzureStorage.
        /// </summary>
        [AzureStorageSettings()]
        [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
        public bool AzureStorageCompressObjectsImport { get => _azureStorageCompressObjectsImport; set => _azureStorageCompressObjectsImport = value; }

        /// <summary>
        /// From here to the environment, the URL and tenant ID are excluded from change capture,
        /// and only the client ID and secret are marked Encrypt and Sanitize.
        /// </summary>
        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageEncryptionKeyUrlImport { get => _azureStorageEncryptionKeyUrlImport; set => _azureStorageEncryptionKeyUrlImport = value; }

        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientIdImport { get => _azureStorageEncryptionClientIdImport; set => _azureStorageEncryptionClientIdImport = value; }

        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientSecretImport { get => _azureStorageEncryptionClientSecretImport; set => _azureStorageEncryptionClientSecretImport = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageTenantIdImport { get => _azureStorageTenantIdImport; set => _azureStorageTenantIdImport = value; }

        /// <summary>
        /// AzureEnvironment enum; as with the other enum settings, any value of the type is stored.
        /// </summary>
        [AzureStorageSettings()]
        public AzureEnvironment AzureStorageEnvironmentImport { get => _azureStorageEnvironmentImport; set => _azureStorageEnvironmentImport = value; }

        /// <summary>
        /// Sanitize without Encrypt, plus PersistedFile: every key file path in this class, Azure
        /// or Google, gets this pair of tags, apart from the key and secret values that also set
        /// Encrypt.
        /// </summary>
        [AzureStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Encryption Key File Path", "Destination Platform Migration Settings", 92)]
        public string AzureCloudStorageEncryptionKeyPathImport { get => _azureCloudStorageEncryptionKeyPathImport; set => _azureCloudStorageEncryptionKeyPathImport = value; }


        //export

        [AzureStorageSettings()]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
        public string AzureStorageDomainNameExport { get => _azureStorageDomainNameExport; set => _azureStorageDomainNameExport = value; }

        /// <summary>
        /// Export twin of the import account name, with the same attributes but a Source Platform
        /// Server Settings section.
        /// </summary>
        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Account Name", "Source Platform Server Settings", 87)]
        public string AzureStorageAccountNameExport { get => _azureStorageAccountNameExport; set => _azureStorageAccountNameExport = value; }

        /// <summary>
        /// Mirrors the import account key's Encrypt and Sanitize flags.
        /// </summary>
        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageAccountKeyExport { get => _azureStorageAccountKeyExport; set => _azureStorageAccountKeyExport = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Container Name", "Source Platform Server Settings", 88)]
        public string AzureStorageContainerNameExport { get => _azureStorageContainerNameExport; set => _azureStorageContainerNameExport = value; }

        /// <summary>
        /// Export has a page size in place of the import side's size, caching and compress
        /// settings; being an int, zero or negative values are accepted here.
        /// </summary>
        [AzureStorageSettings()]
        [ReportingLayout("List Objects Page Size", "Source Platform Server Settings", 89)]
        public int AzureStorageExportPageSize { get => _azureStorageExportPageSize; set => _azureStorageExportPageSize = value; }

        /// <summary>
        /// Key URL and tenant ID skip change capture, as on the import side.
        /// </summary>
        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageEncryptionKeyUrlExport { get => _azureStorageEncryptionKeyUrlExport; set => _azureStorageEncryptionKeyUrlExport = value; }

        [AzureStorageSettings()]
        [ExcludeFromChangeCapture()]
        public string AzureStorageTenantIdExport { get => _azureStorageTenantIdExport; set => _azureStorageTenantIdExport = value; }

        [AzureStorageSettings()]
        public AzureEnvironment AzureStorageEnvironmentExport { get => _azureStorageEnvironmentExport; set => _azureStorageEnvironmentExport = value; }

        /// <summary>
        /// Client ID and secret on export are Encrypt and Sanitize, matching import.
        /// </summary>
        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientIdExport { get => _azureStorageEncryptionClientIdExport; set => _azureStorageEncryptionClientIdExport = value; }

        [AzureStorageSettings(Encrypt = true, Sanitize = true)]
        public string AzureStorageEncryptionClientSecretExport { get => _azureStorageEncryptionClientSecretExport; set => _azureStorageEncryptionClientSecretExport = value; }

        /// <summary>
        /// The export side holds a decryption key path rather than an encryption key path, with the
        /// same Sanitize and PersistedFile tags.
        /// </summary>
        [AzureStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Decryption Key File Path", "Source Platform Server Settings", 90)]
        public string AzureCloudStorageDecryptionKeyPathExport { get => _azureCloudStorageDecryptionKeyPathExport; set => _azureCloudStorageDecryptionKeyPathExport = value; }

        //googlecloudstorage
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        public string GoogleCloudStorageDomainNameImport { get => _googleCloudStorageDomainNameImport; set => _googleCloudStorageDomainNameImport = value; }

        /// <summary>
        /// Google import keeps a service account email and two key file paths beside the chosen
        /// authentication method; all are stored whichever method is chosen.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Service Account Email Address", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStorageServiceAccountEmailImport { get => _googleCloudStorageServiceAccountEmailImport; set => _googleCloudStorageServiceAccountEmailImport = value; }

        /// <summary>
        /// Key paths use Sanitize and PersistedFile but not Encrypt, unlike the Azure and Amazon
        /// secret values.
        /// </summary>
        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Private Key Path", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStoragePrivateKeyPathImport { get => _googleCloudStoragePrivateKeyPathImport; set => _googleCloudStoragePrivateKeyPathImport = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("JSON Key Path", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStorageJsonKeyPathImport { get => _googleCloudStorageJsonKeyPathImport; set => _googleCloudStorageJsonKeyPathImport = value; }

        /// <summary>
        /// Enum choice of authentication method; the setter stores any value of the type.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Google Authentication Method", "Source Platform Server Settings", 88)]
        public GoogleAuthenticationMethod GoogleCloudStorageAuthenticationMethodImport { get => _googleCloudStorageAuthenticationMethodImport; set => _googleCloudStorageAuthenticationMethodImport = value; }

        /// <summary>
        /// Bucket name, like the Azure container name, is excluded from change capture.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Bucket Name", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStorageBucketNameImport { get => _googleCloudStorageBucketNameImport; set => _googleCloudStorageBucketNameImport = value; }

        /// <summary>
        /// A long size limit, the same type as the Azure import max file size.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
        public long GoogleCloudStorageMaxFileSizeImport { get => _googleCloudStorageMaxFileSizeImport; set => _googleCloudStorageMaxFileSizeImport = value; }

        [GoogleCloudStorageSettings()]
        public bool GoogleCloudStorageUseObjectCachingImport { get => _googleCloudStorageUseObjectCachingImport; set => _googleCloudStorageUseObjectCachingImport = value; }

        /// <summary>
        /// Read by CloudStorageCompressItems when bnq is GoogleCloudStorage.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
        public bool GoogleCloudStorageCompressObjectsImport { get => _googleCloudStorageCompressObjectsImport; set => _googleCloudStorageCompressObjectsImport = value; }

        /// <summary>
        /// The KMS key name is a plain string excluded from change capture, while the encryption
        /// key path below is tagged Sanitize and PersistedFile instead.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("KMS Key Full Name", "Destination Platform Migration Settings", 92)]
        public string GoogleCloudStorageKMSKeyFullNameImport { get => _googleCloudStorageKMSKeyFullNameImport; set => _googleCloudStorageKMSKeyFullNameImport = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Encryption Key File Path", "Destination Platform Migration Settings", 93)]
        public string GoogleCloudStorageEncryptionKeyPathImport { get => _googleCloudStorageEncryptionKeyPathImport; set => _googleCloudStorageEncryptionKeyPathImport = value; }

        /// <summary>
        /// Google export mirrors import for domain, service account email, key paths,
        /// authentication method and bucket, then has a page size and decryption key path instead
        /// of the size, caching, compress and KMS settings.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
        public string GoogleCloudStorageDomainNameExport { get => _googleCloudStorageDomainNameExport; set => _googleCloudStorageDomainNameExport = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Service Account Email Address", "Source Platform Server Settings", 87)]
        [ExcludeFromChangeCapture()]
        public string GoogleCloudStorageServiceAccountEmailExport { get => _googleCloudStorageServiceAccountEmailExport; set => _googleCloudStorageServiceAccountEmailExport = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Private Key Path", "Source Platform Server Settings", 88)]
        public string GoogleCloudStoragePrivateKeyPathExport { get => _googleCloudStoragePrivateKeyPathExport; set => _googleCloudStoragePrivateKeyPathExport = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("JSON Key Path", "Source Platform Server Settings", 88)]
        public string GoogleCloudStorageJsonKeyPathExport { get => _googleCloudStorageJsonKeyPathExport; set => _googleCloudStorageJsonKeyPathExport = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Google Authentication Method", "Source Platform Server Settings", 88)]
        public GoogleAuthenticationMethod GoogleCloudStorageAuthenticationMethodExport { get => _googleCloudStorageAuthenticationMethodExport; set => _googleCloudStorageAuthenticationMethodExport = value; }

        [GoogleCloudStorageSettings()]
        [ReportingLayout("Bucket Name", "Source Platform Server Settings", 89)]
        [ExcludeFromChangeCapture()]
        public string GoogleCloudStorageBucketNameExport { get => _googleCloudStorageBucketNameExport; set => _googleCloudStorageBucketNameExport = value; }

        /// <summary>
        /// Int page size, the same shape as AzureStorageExportPageSize.
        /// </summary>
        [GoogleCloudStorageSettings()]
        [ReportingLayout("List Objects Page Size", "Source Platform Migration Settings", 90)]
        public int GoogleCloudStorageExportPageSize { get => _googleCloudStorageExportPageSize; set => _googleCloudStorageExportPageSize = value; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [PersistedFile()]
        [ReportingLayout("Decryption Key File Path", "Source Platform Migration Settings", 91)]
        public string GoogleCloudStorageDecryptionKeyPathExport { get => _googleCloudStorageDecryptionKeyPathExport; set => _googleCloudStorageDecryptionKeyPathExport = value; }

        //google takeout 
        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Bucket Prefix Export", "Source Platform Migration Settings", 92)]
        [ExcludeFromChangeCapture()]
        public string GoogleTakeoutBucketPrefixExport { get => _googleTakeoutBucketPrefixExport; set => _googleTakeoutBucketPrefixExport = value; }

        /// <summary>
        /// Local storage location as a string; like the prefix above, it skips change capture, and
        /// the setter does no path check.
        /// </summary>
        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Temporary Local Storage Export", "Source Platform Migration Settings", 93)]
        [ExcludeFromChangeCapture()]
        public string GoogleTakeoutTemporaryLocalStorageExport { get => _googleTakeoutTemporaryLocalStorageExport; set => _googleTakeoutTemporaryLocalStorageExport = value; }

        /// <summary>
        /// The getter hands out the stored list, so additions through it change this configuration;
        /// a null list can be stored.
        /// </summary>
        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Included MBox Files Export", "Source Platform Migration Settings", 94)]
        public List<string> GoogleTakeoutIncludedMboxFiles { get => _googleTakeoutIncludedMboxFiles; set => _googleTakeoutIncludedMboxFiles = value; }

        /// <summary>
        /// Unlike the prefix and local storage settings above, this Takeout boolean is not excluded
        /// from change capture.
        /// </summary>
        [GoogleTakeoutSettings()]
        [ReportingLayout("Takeout Process Quarantine Mbox Export", "Source Platform Migration Settings", 95)]
        public bool GoogleTakeoutAlwaysProcessQuarantineMbox { get => _googleTakeoutAlwaysProcessQuarantineMbox; set => _googleTakeoutAlwaysProcessQuarantineMbox = value; }

        //Amazon
        [AmazonStorageSettings()]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        public string AmazonStorageDomainNameImport { get => _amazonStorageDomainNameImport; set => _amazonStorageDomainNameImport = value; }

        /// <summary>
        /// Access and secret keys set Encrypt and Sanitize and have no reporting layout, the same
        /// treatment as the Azure account key.
        /// </summary>
        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageAccessKeyImport { get => _amazonStorageAccessKeyImport; set => _amazonStorageAccessKeyImport = value; }

        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageSecretKeyImport { get => _amazonStorageSecretKeyImport; set => _amazonStorageSecretKeyImport = value; }

        /// <summary>
        /// Bucket name excluded from change capture, as are the Google bucket and Azure container
        /// names.
        /// </summary>
        [AmazonStorageSettings()]
        [ExcludeFromChangeCapture()]
        [ReportingLayout("Bucket Name", "Destination Platform Server Settings", 87)]
        public string AmazonStorageBucketNameImport { get => _amazonStorageBucketNameImport; set => _amazonStorageBucketNameImport = value; }
    }
}
