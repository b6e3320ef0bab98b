/*
 * Holds a block of migration settings as properties that read and write their own backing fields.
 * Attributes attach metadata that reflection-based code can read: a readiness key with an optional
 * prefix key, a setting category with Sanitize and Encrypt flags, a report label with a section
 * and a number, and markers such as ExcludeFromChangeCapture, PersistedFile and GlobalSetting.
 * Properties without the Export suffix mostly carry ExchangeWsSetting and report under Destination
 * sections, while Export ones mostly carry ExchangeWsExportSetting and report under Source
 * Platform Server Settings. Accessors do no validation, with three exceptions: the team site URL
 * setter trims slashes, and two Export getters return fixed values for one platform. Those two
 * getters also read MigrationPlatform at read time; apart from that, no property depends on
 * another or on call order.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// The setting is stored exactly as set. Its attribute stack is the pattern most properties
        /// below follow: a readiness key and prefix key, a setting category, and a report label,
        /// section and number.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsUseLoggedInCredentials", "Settings_Prefix_Authentication")]
        [ExchangeWsSetting]
        [ReportingLayout("Use Workstation Credentials", "Destination Platform Server Settings", 91.1f)]
        public bool ExchangeWsUseLoggedInCredentials { get => _exchangeWsUseLoggedInCredentials; set => _exchangeWsUseLoggedInCredentials = value; }

        /// <summary>
        /// Sanitize = true is metadata only. The setter stores the text unchanged, including null,
        /// whitespace or a trailing slash, and any sanitizing is up to code that reads the flag.
        /// </summary>
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("Direct Exchange EWS URL", "Destination Platform Server Settings", 90.1f)]
        public string ExchangeWsDirectEWSUrl { get => _exchangeWsDirectEWSUrl; set => _exchangeWsDirectEWSUrl = value; }

        /// <summary>
        /// Unlike the workstation credentials flag above, this property has no MigrationReadiness
        /// attribute, so readiness handling keyed on that attribute does not see it.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Include Public Folders In User List", "Destination Platform Server Settings", 93.1f)]
        public bool ExchangeWsIncludePublicFoldersList { get => _exchangeWsIncludePublicFoldersList; set => _exchangeWsIncludePublicFoldersList = value; }

        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("SharePoint Admin Url", "Destination Platform Server Settings", 98)]
        public string SharePointAdminUrl { get => _sharePointAdminUrl; set => _sharePointAdminUrl = value; }

        /// <summary>
        /// The enum value is stored without checking that it is a defined member, because C# enums
        /// accept any value of their underlying integer type.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Cloud Deployment", "Destination Platform Server Settings", 98)]
        public AzureEnvironment AzureEnvironment { get => _azureEnvironment; set => _azureEnvironment = value; }

        [ExchangeWsSetting]
        [ReportingLayout("Hybrid", "Destination Platform Server Settings", 98)]
        public bool SharePointHybrid { get => _sharePointHybrid; set => _sharePointHybrid = value; }

        /// <summary>
        /// This property and PreviousDocumentVersionsEnabled below are independent fields, and
        /// neither setter changes the other.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Previous Document Versions", "Destination Platform Server Settings", 98)]
        public DocumentVersions PreviousDocumentVersions { get => _previousDocumentVersions; set => _previousDocumentVersions = value; }

        [ExchangeWsSetting]
        [ReportingLayout("Document Versions Enabled", "Destination Platform Server Settings", 98)]
        public bool PreviousDocumentVersionsEnabled { get => _previousDocumentVersionsEnabled; set => _previousDocumentVersionsEnabled = value; }


        /// <summary>
        /// This flag shares the Settings_Prefix_Sharepoint_MigrationApi readiness prefix with the
        /// storage settings below. They are separate fields, so turning the flag off leaves their
        /// values intact.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApi", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Migration Api", "Destination Platform Migration Settings", 98)]
        public bool SharePointOnlineMigrationApi { get => _sharePointOnlineMigrationApi; set => _sharePointOnlineMigrationApi = value; }

        /// <summary>
        /// This property carries no attributes, so attribute-driven handling such as readiness
        /// checks, setting categories or reports passes over it. Any int, including zero or a
        /// negative number, is kept.
        /// </summary>
        public int SharePointOnlineMigrationApiMaxPackageItems { get => _sharePointOnlineMigrationApiMaxPackageItems; set => _sharePointOnlineMigrationApiMaxPackageItems = value; }

        /// <summary>
        /// Also attribute-free, and typed long so it can hold values above int.MaxValue
        /// (2,147,483,647), which the int item limit above cannot.
        /// </summary>
        public long SharePointOnlineMigrationApiMaxPackageSize { get => _sharePointOnlineMigrationApiMaxPackageSize; set => _sharePointOnlineMigrationApiMaxPackageSize = value; }

        /// <summary>
        /// The account name, key, backoff and retry settings below are stored whatever this choice
        /// is, and nothing here checks that they fit it.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorage", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage", "Destination Platform Server Settings", 98)]
        public SharePointMigrationApiStorage SharePointOnlineMigrationApiStorage { get => _sharePointOnlineMigrationApiStorage; set => _sharePointOnlineMigrationApiStorage = value; }

        /// <summary>
        /// ExcludeFromChangeCapture sets this name apart from the key below, which lacks that
        /// attribute but is marked Encrypt. The two attributes are independent flags.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountName", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Storage Account Name", "Destination Platform Server Settings", 98)]
        [ExcludeFromChangeCapture]
        public string SharePointOnlineMigrationApiStorageAccountName { get => _sharePointOnlineMigrationApiStorageAccountName; set => _sharePointOnlineMigrationApiStorageAccountName = value; }

        /// <summary>
        /// Encrypt and Sanitize are metadata only: the getter returns and the setter stores the key
        /// as given, so any encryption or masking is up to code reading those flags.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountKey", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Storage Account Key", "Destination Platform Server Settings", 98)]
        public string SharePointOnlineMigrationApiStorageAccountKey { get => _sharePointOnlineMigrationApiStorageAccountKey; set => _sharePointOnlineMigrationApiStorageAccountKey = value; }

        /// <summary>
        /// There is no range check, so zero or a negative value reaches whichever retry code reads
        /// it.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryBackoffSeconds", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Backoff", "Destination Platform Server Settings", 98)]
        public int SharePointOnlineMigrationApiStorageRetryBackoffSeconds { get => _sharePointOnlineMigrationApiStorageRetryBackoffSeconds; set => _sharePointOnlineMigrationApiStorageRetryBackoffSeconds = value; }


        /// <summary>
        /// This count is read alongside the backoff above, but neither property checks the other.
        /// The pair is repeated with an Export suffix further down.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryCount", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Count", "Destination Platform Server Settings", 98)]
        public int SharePointOnlineMigrationApiStorageRetryCount { get => _sharePointOnlineMigrationApiStorageRetryCount; set => _sharePointOnlineMigrationApiStorageRetryCount = value; }

        /// <summary>
        /// This flag has its own field, so it can differ from SharePointOnlineMigrationApi even
        /// though both share the Migration Api label and a Destination section.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Migration Api", "Destination Platform Migration Settings", 98)]
        public bool SharePointOnlineMigrationApiExport { get => _sharePointOnlineMigrationApiExport; set => _sharePointOnlineMigrationApiExport = value; }

        /// <summary>
        /// Like the non-Export account name, this one is excluded from change capture. Its report
        /// label adds an Azure prefix to that one's.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountNameExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Account Name", "Destination Platform Server Settings", 98)]
        [ExcludeFromChangeCapture]
        public string SharePointOnlineMigrationApiStorageAccountNameExport { get => _sharePointOnlineMigrationApiStorageAccountNameExport; set => _sharePointOnlineMigrationApiStorageAccountNameExport = value; }

        /// <summary>
        /// It carries the same metadata as SharePointOnlineMigrationApiStorageAccountKey. The field
        /// holds the value as set, and Encrypt and Sanitize are left to reflection-based readers.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageAccountKeyExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("Azure Storage Account Key", "Destination Platform Server Settings", 98)]
        public string SharePointOnlineMigrationApiStorageAccountKeyExport { get => _sharePointOnlineMigrationApiStorageAccountKeyExport; set => _sharePointOnlineMigrationApiStorageAccountKeyExport = value; }

        /// <summary>
        /// Every readiness key in this Export group ends in Export but keeps the
        /// Settings_Prefix_Sharepoint_MigrationApi prefix of the group above.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Backoff", "Destination Platform Server Settings", 98)]
        public int SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport { get => _sharePointOnlineMigrationApiStorageRetryBackoffSecondsExport; set => _sharePointOnlineMigrationApiStorageRetryBackoffSecondsExport = value; }


        /// <summary>
        /// This ends the Export storage group, which mirrors the five storage settings above field
        /// for field, each with its own backing value.
        /// </summary>
        [MigrationReadiness("Settings_SharePointOnlineMigrationApiStorageRetryCountExport", "Settings_Prefix_Sharepoint_MigrationApi")]
        [ExchangeWsSetting]
        [ReportingLayout("Azure Storage Retry Count", "Destination Platform Server Settings", 98)]
        public int SharePointOnlineMigrationApiStorageRetryCountExport { get => _sharePointOnlineMigrationApiStorageRetryCountExport; set => _sharePointOnlineMigrationApiStorageRetryCountExport = value; }

        /// <summary>
        /// The SharePoint retry count and timeout carry report numbers 99 and 100, after the run of
        /// 98s above. Neither is range-checked, so zero or negative values are kept.
        /// </summary>
        [MigrationReadiness("Settings_SharePointRetryCount", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("SharePoint Retry Count", "Destination Platform Server Settings", 99)]
        public int SharePointRetryCount { get => _sharePointRetryCount; set => _sharePointRetryCount = value; }

        /// <summary>
        /// This setting is separate from SharePointProvisionSitesTimeoutCheck below; changing one
        /// has no effect on the other.
        /// </summary>
        [MigrationReadiness("Settings_SharePointTimeout", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("SharePoint Timeout", "Destination Platform Server Settings", 100)]
        public int SharePointTimeout { get => _sharePointTimeout; set => _sharePointTimeout = value; }

        /// <summary>
        /// This flag reports under the Migration Settings section rather than Server Settings, as
        /// do the provisioning and folder options that follow.
        /// </summary>
        [MigrationReadiness("Settings_SharePointProvisionOneDriveSite", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Provision Sites", "Destination Platform Migration Settings", 225)]
        public bool SharePointProvisionOneDriveSite { get => _sharePointProvisionOneDriveSite; set => _sharePointProvisionOneDriveSite = value; }

        /// <summary>
        /// The int is stored as given, and nothing ties it to the provisioning flag above, so it
        /// keeps its value when provisioning is off.
        /// </summary>
        [MigrationReadiness("Settings_SharePointProvisionSitesTimeoutCheck", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Provision Sites Timeout Check", "Destination Platform Migration Settings", 226)]
        public int SharePointProvisionSitesTimeoutCheck { get => _sharePointProvisionSitesTimeoutCheck; set => _sharePointProvisionSitesTimeoutCheck = value; }

        /// <summary>
        /// Unlike its neighbours, this flag has no MigrationReadiness attribute, so only its
        /// setting and report metadata describe it.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("SharePoint Education License", "Destination Platform Migration Settings", 228.2f)]
        public bool SharePointEducationLicense { get => _sharePointEducationLicense; set => _sharePointEducationLicense = value; }

        [MigrationReadiness("Settings_SharePointTeamSiteUrl", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("Team Sites Url", "Destination Platform Migration Settings", 227)]
        public string SharePointTeamSiteUrl { get => _sharePointTeamSiteUrl; set => _sharePointTeamSiteUrl = value?.Trim('/'); }

        /// <summary>
        /// Unlike SharePointTeamSiteUrl above, this setter does not trim, so a trailing slash
        /// entered here is kept.
        /// </summary>
        [ExchangeWsSetting(Sanitize = true)]
        [ReportingLayout("My Sites Url", "Destination Platform Migration Settings", 227)]
        public string SharePointMySitesUrlExport { get => _sharePointMySitesUrlExport; set => _sharePointMySitesUrlExport = value; }

        [MigrationReadiness("Settings_SharePointTruncateFolder", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Truncate Folders and Files", "Destination Platform Migration Settings", 222)]
        public bool SharePointTruncateFolder { get => _sharePointTruncateFolder; set => _sharePointTruncateFolder = value; }

        /// <summary>
        /// This flag shares report number 222 with the truncate and metadata flags around it. Each
        /// has its own field, and none implies another.
        /// </summary>
        [MigrationReadiness("Settings_SharePointPatchPermissions", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Patch Permissions", "Destination Platform Migration Settings", 222)]
        public bool SharePointPatchPermissions { get => _sharePointPatchPermissions; set => _sharePointPatchPermissions = value; }

        /// <summary>
        /// There is no readiness attribute, so this flag appears in setting and report metadata
        /// only.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Document Metadata", "Destination Platform Migration Settings", 222)]
        public bool SharePointDocumentMetadata { get => _sharePointDocumentMetadata; set => _sharePointDocumentMetadata = value; }

        [MigrationReadiness("Settings_SharePointPreserveFileCreatedModifiedDates", "Settings_Prefix_Sharepoint")]
        [ExchangeWsSetting]
        [ReportingLayout("Preserve File Created and Modified Dates", "Destination Platform Migration Settings", 223)]
        public bool SharePointPreserveFileCreatedModifiedDates { get => _sharePointPreserveFileCreatedModifiedDates; set => _sharePointPreserveFileCreatedModifiedDates = value; }

        /// <summary>
        /// GlobalSetting takes the place of the ExchangeWsSetting category here. The report section
        /// is Document Options, and the readiness prefix is Settings_Prefix_Document.
        /// </summary>
        [MigrationReadiness("Settings_SharePointTopLevelFolder", "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Top Level Folder", "Document Options", 223.05f)]
        public string SharePointTopLevelFolder { get => _sharePointTopLevelFolder; set => _sharePointTopLevelFolder = value; }

        /// <summary>
        /// This property has the same GlobalSetting metadata and report number as the top level
        /// folder but a SharePoint readiness prefix. An empty or null name is stored as given.
        /// </summary>
        [MigrationReadiness("Settings_OrphanedItemsFolder", "Settings_Prefix_Sharepoint")]
        [GlobalSetting]
        [ReportingLayout("Orphan Folder", "Document Options", 223.05f)]
        public string OrphanedItemsFolder { get => _orphanedItemsFolder; set => _orphanedItemsFolder = value; }


        /// <summary>
        /// Its readiness prefix, Settings_Prefix_Transfer, is the one used by the Export retry,
        /// wait time and timeout settings further down.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsAnchorMailbox", "Settings_Prefix_Transfer")]
        [ExchangeWsSetting]
        [ReportingLayout("Use X-AnchorMailbox Header", "Destination Platform Server Settings", 223.1f)]
        public bool ExchangeWsAnchorMailbox { get => _exchangeWsAnchorMailbox; set => _exchangeWsAnchorMailbox = value; }

        /// <summary>
        /// There is no readiness attribute. Report number 0 is the lowest used in this block.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Office Appointment Body Type", "Destination Platform Migration Settings", 0)]
        public OfficeAppointmentBodyType OfficeAppointmentBodyType { get => _officeAppointmentBodyType; set => _officeAppointmentBodyType = value; }

        /// <summary>
        /// With no attributes, this plan setting is left out of any handling that selects
        /// properties by the setting, readiness or report attributes.
        /// </summary>
        public O365Plan Office365PlanOptionExport { get => _office365PlanOptionExport; set => _office365PlanOptionExport = value; }

        /// <summary>
        /// This is the first property with ExchangeWsExportSetting. It has a readiness entry but no
        /// ReportingLayout, so no report label or section is attached to it.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsRequestVersionExport", "Settings_Prefix_Authentication")]
        [ExchangeWsExportSetting]
        public ExchangeVersion ExchangeWsRequestVersionExport { get => _exchangeWsRequestVersionExport; set => _exchangeWsRequestVersionExport = value; }

        /// <summary>
        /// The auto discovery URL and the direct EWS URL below are separate strings. Neither setter
        /// checks that only one is filled, and both keep the text unchanged.
        /// </summary>
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Auto Discovery URL", "Source Platform Server Settings", 31)]
        public string ExchangeWsAutoDiscoveryUrlExport { get => _exchangeWsAutoDiscoveryUrlExport; set => _exchangeWsAutoDiscoveryUrlExport = value; }

        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Admin Name", "Source Platform Server Settings", 29)]
        public string ExchangeWsAdminNameExport { get => _exchangeWsAdminNameExport; set => _exchangeWsAdminNameExport = value; }

        /// <summary>
        /// This password has Encrypt and Sanitize but no ReportingLayout, so unlike the storage
        /// keys and the PFX password it has no report label. The field still holds the value as
        /// set.
        /// </summary>
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        public string ExchangeWsAdminPasswordExport { get => _exchangeWsAdminPasswordExport; set => _exchangeWsAdminPasswordExport = value; }

        /// <summary>
        /// The client ID, the secret and the PFX settings below are independent strings, and
        /// nothing here requires the secret or the certificate pair to be filled.
        /// </summary>
        [ExchangeWsExportSetting]
        [ReportingLayout("Client ID", "Source Platform Server Settings", 86)]
        [ExcludeFromChangeCapture]
        public string MicrosoftGraphClientIdExport { get => _microsoftGraphClientIdExport; set => _microsoftGraphClientIdExport = value; }

        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        public string MicrosoftGraphClientSecretExport { get => _microsoftGraphClientSecretExport; set => _microsoftGraphClientSecretExport = value; }

        /// <summary>
        /// Although its name ends in Export, this property carries ExchangeWsSetting, so readers
        /// filtering on that attribute group it with the destination settings.
        /// </summary>
        [ExchangeWsSetting]
        [ReportingLayout("Default SharePoint Document Library Name", "Source Platform Server Settings", 86)]
        public string SharePointDefaultDocumentLibraryNameExport { get => _sharePointDefaultDocumentLibraryNameExport; set => _sharePointDefaultDocumentLibraryNameExport = value; }

        /// <summary>
        /// PersistedFile appears only on this property in this block. The setter stores the path
        /// text alone and does not open or check the file.
        /// </summary>
        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("PFX Certificate Path", "Source Platform Server Settings", 86)]
        [PersistedFile]
        public string MicrosoftGraphPfxCertificatePathExport { get => _microsoftGraphPfxCertificatePathExport; set => _microsoftGraphPfxCertificatePathExport = value; }

        /// <summary>
        /// The certificate password carries Encrypt and Sanitize like the other secrets but, unlike
        /// the client secret above, also has a report label.
        /// </summary>
        [ExchangeWsExportSetting(Encrypt = true, Sanitize = true)]
        [ReportingLayout("PFX Certificate Password", "Source Platform Server Settings", 86)]
        public string MicrosoftGraphPfxCertificatePasswordExport { get => _microsoftGraphPfxCertificatePasswordExport; set => _microsoftGraphPfxCertificatePasswordExport = value; }

        [ExchangeWsExportSetting]
        [ReportingLayout("Microsoft 365 Group Email", "Source Platform Server Settings", 86)]
        [ExcludeFromChangeCapture]
        public string Office365GroupEmailExport { get => _office365GroupEmailExport; set => _office365GroupEmailExport = value; }

        /// <summary>
        /// This is the only readiness attribute here given a single argument with no prefix key,
        /// whereas the Graph timeout and retry count below use Settings_Prefix_Office_Groups.
        /// </summary>
        [MigrationReadiness("Settings_MicrosoftGraphPageSizeExport")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Maximum Results Per Request", "Source Platform Server Settings", 86)]
        public int MicrosoftGraphPageSizeExport { get => _microsoftGraphPageSizeExport; set => _microsoftGraphPageSizeExport = value; }

        [MigrationReadiness("Settings_MicrosoftGraphTimeoutExport", "Settings_Prefix_Office_Groups")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Timeout", "Source Platform Server Settings", 86)]
        public int MicrosoftGraphTimeoutExport { get => _microsoftGraphTimeoutExport; set => _microsoftGraphTimeoutExport = value; }

        /// <summary>
        /// The Graph timeout and retry count share report number 86 with the other Graph settings
        /// above and are stored without range checks.
        /// </summary>
        [MigrationReadiness("Settings_MicrosoftGraphRetryCountExport", "Settings_Prefix_Office_Groups")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Retry Count", "Source Platform Server Settings", 86)]
        public int MicrosoftGraphRetryCountExport { get => _microsoftGraphRetryCountExport; set => _microsoftGraphRetryCountExport = value; }

        [ExchangeWsExportSetting]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 28)]
        public string ExchangeWsDomainNameExport { get => _exchangeWsDomainNameExport; set => _exchangeWsDomainNameExport = value; }

        /// <summary>
        /// The test user and public folder user names are excluded from change capture, like the
        /// client ID and group email above.
        /// </summary>
        [ExchangeWsExportSetting]
        [ReportingLayout("Test User Name", "Source Platform Server Settings", 28.1f)]
        [ExcludeFromChangeCapture]
        public string ExchangeWsTestUserNameExport { get => _exchangeWsTestUserNameExport; set => _exchangeWsTestUserNameExport = value; }

        [MigrationReadiness("Settings_ExchangeWsPublicFolderUserNameExport", "Settings_Prefix_Public_Folders")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Public Folder User Name", "Source Platform Server Settings", 28.2f)]
        [ExcludeFromChangeCapture]
        public string ExchangeWsPublicFolderUserNameExport { get => _exchangeWsPublicFolderUserNameExport; set => _exchangeWsPublicFolderUserNameExport = value; }

        /// <summary>
        /// The retry count, maximum wait time and timeout make up the transfer group. The maximum
        /// wait time is long and the others int, and none are range-checked.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsRetryCountExport", "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Retry Count", "Source Platform Server Settings", 36)]
        public int ExchangeWsRetryCountExport { get => _exchangeWsRetryCountExport; set => _exchangeWsRetryCountExport = value; }

        [MigrationReadiness("Settings_ExchangeWsMaxWaitTimeExport", "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Max Wait Time", "Source Platform Server Settings", 36.1f)]
        public long ExchangeWsMaxWaitTimeExport { get => _exchangeWsMaxWaitTimeExport; set => _exchangeWsMaxWaitTimeExport = value; }

        [MigrationReadiness("Settings_ExchangeWsTimeoutExport", "Settings_Prefix_Transfer")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Timeout", "Source Platform Server Settings", 37)]
        public int ExchangeWsTimeoutExport { get => _exchangeWsTimeoutExport; set => _exchangeWsTimeoutExport = value; }

        /// <summary>
        /// When PlatformHelper.IsOffice365ExchangeOnlineArchiveExport(MigrationPlatform) is true,
        /// the getter returns Impersonation whatever the field holds, while the setter still writes
        /// the field. The check runs on every read, so switching MigrationPlatform away from that
        /// platform exposes the last value set again.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsCredentialMethodExport", "Settings_Prefix_Authentication")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Credential Method", "Source Platform Server Settings", 33)]
        [ExcludeFromChangeCapture]
        public ExchangeCredentialMethod ExchangeWsCredentialMethodExport { get => PlatformHelper.IsOffice365ExchangeOnlineArchiveExport(MigrationPlatform) ? ExchangeCredentialMethod.Impersonation : _exchangeWsCredentialMethodExport; set => _exchangeWsCredentialMethodExport = value; }

        /// <summary>
        /// This getter applies the same platform override, forcing Modern. Both getters read
        /// MigrationPlatform at get time, so changing the platform changes what both return without
        /// any setter call.
        /// </summary>
        [ExchangeWsExportSetting]
        [ReportingLayout("Authentication Method", "Source Platform Server Settings", 32)]
        [ExcludeFromChangeCapture]
        public ExchangeWSAuthenticationMethod ExchangeWsAuthenticationMethodExport { get => PlatformHelper.IsOffice365ExchangeOnlineArchiveExport(MigrationPlatform) ? ExchangeWSAuthenticationMethod.Modern : _exchangeWsAuthenticationMethodExport; set => _exchangeWsAuthenticationMethodExport = value; }

        /// <summary>
        /// The Export workstation credentials flag is a separate field from the destination flag
        /// near the top, so the two sides can differ.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsUseLoggedInCredentialsExport", "Settings_Prefix_Authentication")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Use Workstation Credentials", "Source Platform Server Settings", 32.1f)]
        public bool ExchangeWsUseLoggedInCredentialsExport { get => _exchangeWsUseLoggedInCredentialsExport; set => _exchangeWsUseLoggedInCredentialsExport = value; }

        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("Direct Exchange EWS URL", "Source Platform Server Settings", 31.1f)]
        public string ExchangeWsDirectEWSUrlExport { get => _exchangeWsDirectEWSUrlExport; set => _exchangeWsDirectEWSUrlExport = value; }

        /// <summary>
        /// Although its name ends in Export, this flag carries ExchangeWsSetting and reports under
        /// a Source section with the Public Folders readiness prefix.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsIncludePublicFoldersListExport", "Settings_Prefix_Public_Folders")]
        [ExchangeWsSetting]
        [ReportingLayout("Include Public Folders List", "Source Platform Server Settings", 32.2f)]
        public bool ExchangeWsIncludePublicFoldersListExport { get => _exchangeWsIncludePublicFoldersListExport; set => _exchangeWsIncludePublicFoldersListExport = value; }

        [ExchangeWsExportSetting(Sanitize = true)]
        [ReportingLayout("SharePoint Admin Url", "Source Platform Server Settings", 38)]
        public string SharePointAdminUrlExport { get => _sharePointAdminUrlExport; set => _sharePointAdminUrlExport = value; }

        /// <summary>
        /// The enum is stored unchecked, like AzureEnvironment, and has its own field, so source
        /// and destination cloud choices are independent.
        /// </summary>
        [MigrationReadiness("Settings_Cloud_Deployment_Export", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("Cloud Deployment", "Source Platform Server Settings", 38)]
        public AzureEnvironment AzureEnvironmentExport { get => _azureEnvironmentExport; set => _azureEnvironmentExport = value; }


        /// <summary>
        /// This Export hybrid flag reports under the same Destination label, section and number as
        /// SharePointHybrid, but it has its own field.
        /// </summary>
        [ExchangeWsExportSetting]
        [ReportingLayout("Hybrid", "Destination Platform Server Settings", 98)]
        public bool SharePointHybridExport { get => _sharePointHybridExport; set => _sharePointHybridExport = value; }


        /// <summary>
        /// Like SharePointRetryCount, this is an int with no range check, but it has its own field,
        /// so the source and destination retry counts can differ.
        /// </summary>
        [MigrationReadiness("Settings_SharePointRetryCountExport", "Settings_Prefix_Sharepoint")]
        [ExchangeWsExportSetting]
        [ReportingLayout("SharePoint Retry Count", "Source Platform Server Settings", 39)]
        public int SharePointRetryCountExport { get => _sharePointRetryCountExport; set => _sharePointRetryCountExport = value; }
    }
}
