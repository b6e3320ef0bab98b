/*
 * Holds admin credentials, certificate folder, name and password, the certificate validity window,
 * the app name and the Azure environment as plain settable properties. Nothing checks the values,
 * so missing or inconsistent input reaches the consumer unchanged.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public class CreateAzureApplicationScriptForConnectionParams
    {
        private string _adminEmail;
        private string _adminPassword;
        private string _certificateFolder;
        private string _certificateName;
        private string _certificatePassword;
        /// <summary>
        /// Unset DateTime fields stay DateTime.MinValue, and nothing requires CertificateEndDate to
        /// come after CertificateStartDate.
        /// </summary>
        private DateTime _certificateStartDate;
        private DateTime _certificateEndDate;
        private string _appName;
        /// <summary>
        /// If never set, this holds the enum's zero value.
        /// </summary>
        private AzureEnvironment _azureEnvironment;

        public CreateAzureApplicationScriptForConnectionParams()
        {
        }

        public string AdminEmail
        {
            get => _adminEmail;
            set => _adminEmail = value;
        }

        public string AdminPassword
        {
            get => _adminPassword;
            set => _adminPassword = value;
        }

        public string CertificateFolder
        {
            get => _certificateFolder;
            set => _certificateFolder = value;
        }

        public string CertificateName
        {
            get => _certificateName;
            set => _certificateName = value;
        }

        public string CertificatePassword
        {
            get => _certificatePassword;
            set => _certificatePassword = value;
        }

        public DateTime CertificateStartDate
        {
            get => _certificateStartDate;
            set => _certificateStartDate = value;
        }

        public DateTime CertificateEndDate
        {
            get => _certificateEndDate;
            set => _certificateEndDate = value;
        }

        public string AppName
        {
            get => _appName;
            set => _appName = value;
        }

        public AzureEnvironment AzureEnvironment
        {
            get => _azureEnvironment;
            set => _azureEnvironment = value;
        }
    }
}
