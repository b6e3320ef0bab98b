/*
 * Holds job settings as plain get/set properties over private fields, each tagged with
 * MaasSettingsAttribute. They cover token and key endpoint strings and secret ids, split into
 * export and import sides, plus the job type, export and import item types, team drive organizer
 * and permissions, a sync id and two connection ids with a backend URL. There is no validation or
 * derived logic: each setter stores its value as given, including null, and each getter returns
 * the stored field.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using MelveVia.Migrate.Migration.Core.RestoreBackup;

namespace MelveVia.Migrate.Migration.Core.ConfigSection
{
    public class MaasSettings
    {
        /// <summary>
        /// The endpoint and secret-id fields are plain strings; nothing here checks their form, and
        /// each stays null until its setter runs.
        /// </summary>
        private string _googleAppsExportAccessTokenObtainEndpoint;
        private string _googleAppsImportAccessTokenObtainEndpoint;
        private string _googleCloudStorageExportAccessTokenObtainEndpoint;
        private string _googleCloudStorageImportAccessTokenObtainEndpoint;
        private string _azureStorageKeyObtainEndpoint;
        private string _azureStorageImportSecretId;
        private string _azureStorageExportSecretId;
        private string _microsoftExportAccessTokenObtainEndpoint;
        private string _microsoftImportAccessTokenObtainEndpoint;

        /// <summary>
        /// Holds its type's default value until JobType is assigned; no code here reads it or
        /// reacts to a change.
        /// </summary>
        private MigrationJobType _jobType;
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        private bool _authBasedOnCertificate;

        private string _googleVaultAccountIdentity;
        /// <summary>
        /// Export and import each keep their own UserType, so the two sides are set independently
        /// and neither is derived from the other.
        /// </summary>
        private UserType _exportItemType;
        private UserType _importItemType;
        private string _teamDriveOrganizerId;
        private string _teamDriveOrganizerEmail;
        /// <summary>
        /// Starts as an empty list, so TeamDrivePermissions reads as empty rather than null until a
        /// caller replaces it.
        /// </summary>
        private List<Permission> _teamDrivePermissions = new List<Permission>();
        private string _amazonStorageKeyObtainEndpoint;
        private string _amazonStorageImportSecretId;
        private string _amazonStorageExportSecretId;
        private string _syncId;
        /// <summary>
        /// Both connection ids are long and default to 0 until set; nothing here tells an unset 0
        /// apart from an assigned id.
        /// </summary>
        private long _coopSourceConnectionId;
        private long _coopTargetConnectionId;
        private string _coopBackendServiceUrl;

        /// <summary>
        /// Has no logic; every value comes from field initializers or setters.
        /// </summary>
        public MaasSettings()
        {
        }

        [MaasSettingsAttribute]
        public string GoogleAppsExportAccessTokenObtainEndpoint
        {
            get => _googleAppsExportAccessTokenObtainEndpoint;
            set => _googleAppsExportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string GoogleAppsImportAccessTokenObtainEndpoint
        {
            get => _googleAppsImportAccessTokenObtainEndpoint;
            set => _googleAppsImportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string GoogleCloudStorageExportAccessTokenObtainEndpoint
        {
            get => _googleCloudStorageExportAccessTokenObtainEndpoint;
            set => _googleCloudStorageExportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string GoogleCloudStorageImportAccessTokenObtainEndpoint
        {
            get => _googleCloudStorageImportAccessTokenObtainEndpoint;
            set => _googleCloudStorageImportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string AzureStorageKeyObtainEndpoint
        {
            get => _azureStorageKeyObtainEndpoint;
            set => _azureStorageKeyObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string AzureStorageImportSecretId
        {
            get => _azureStorageImportSecretId;
            set => _azureStorageImportSecretId = value;
        }

        [MaasSettingsAttribute]
        public string AzureStorageExportSecretId
        {
            get => _azureStorageExportSecretId;
            set => _azureStorageExportSecretId = value;
        }

        [MaasSettingsAttribute]
        public string MicrosoftExportAccessTokenObtainEndpoint
        {
            get => _microsoftExportAccessTokenObtainEndpoint;
            set => _microsoftExportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string MicrosoftImportAccessTokenObtainEndpoint
        {
            get => _microsoftImportAccessTokenObtainEndpoint;
            set => _microsoftImportAccessTokenObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public MigrationJobType JobType
        {
            get => _jobType;
            set => _jobType = value;
        }

        [MaasSettingsAttribute]
        public bool AuthBasedOnCertificate
        {
            get => _authBasedOnCertificate;
            set => _authBasedOnCertificate = value;
        }

        [MaasSettingsAttribute]
        public string GoogleVaultAccountIdentity
        {
            get => _googleVaultAccountIdentity;
            set => _googleVaultAccountIdentity = value;
        }

        [MaasSettingsAttribute]
        public UserType ExportItemType
        {
            get => _exportItemType;
            set => _exportItemType = value;
        }

        [MaasSettingsAttribute]
        public UserType ImportItemType
        {
            get => _importItemType;
            set => _importItemType = value;
        }

        [MaasSettingsAttribute]
        public string TeamDriveOrganizerId
        {
            get => _teamDriveOrganizerId;
            set => _teamDriveOrganizerId = value;
        }

        [MaasSettingsAttribute]
        public string TeamDriveOrganizerEmail
        {
            get => _teamDriveOrganizerEmail;
            set => _teamDriveOrganizerEmail = value;
        }

        /// <summary>
        /// The only property whose attribute sets SerializeAsJson = true; every other property in
        /// this class uses MaasSettingsAttribute with no arguments.
        /// </summary>
        [MaasSettingsAttribute(SerializeAsJson = true)]
        public List<Permission> TeamDrivePermissions
        {
            get => _teamDrivePermissions;
            set => _teamDrivePermissions = value;
        }

        [MaasSettingsAttribute]
        public string AmazonStorageKeyObtainEndpoint
        {
            get => _amazonStorageKeyObtainEndpoint;
            set => _amazonStorageKeyObtainEndpoint = value;
        }

        [MaasSettingsAttribute]
        public string AmazonStorageImportSecretId
        {
            get => _amazonStorageImportSecretId;
            set => _amazonStorageImportSecretId = value;
        }

        [MaasSettingsAttribute]
        public string AmazonStorageExportSecretId
        {
            get => _amazonStorageExportSecretId;
            set => _amazonStorageExportSecretId = value;
        }

        [MaasSettingsAttribute]
        public string SyncId
        {
            get => _syncId;
            set => _syncId = value;
        }

        [MaasSettingsAttribute]
        public long CoopSourceConnectionId
        {
            get => _coopSourceConnectionId;
            set => _coopSourceConnectionId = value;
        }

        [MaasSettingsAttribute]
        public long CoopTargetConnectionId
        {
            get => _coopTargetConnectionId;
            set => _coopTargetConnectionId = value;
        }

        [MaasSettingsAttribute]
        public string CoopBackendServiceUrl
        {
            get => _coopBackendServiceUrl;
            set => _coopBackendServiceUrl = value;
        }
    }
}
