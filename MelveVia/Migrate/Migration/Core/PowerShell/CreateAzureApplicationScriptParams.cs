/*
 * Carries the inputs for a script that creates an Azure application with a certificate: where the
 * certificate goes, its name, password and validity dates, the app name and the Azure environment.
 * Each property reads and writes its own backing field without checks or conversion, so strings
 * left unset stay null.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    /// <summary>
    /// Same certificate and app fields as the connection variant, but with no admin credentials.
    /// </summary>
    public class CreateAzureApplicationScriptParams
    {
        /// <summary>
        /// These fields are reached only through their matching properties, and nothing here reads
        /// them together.
        /// </summary>
        private string _certificateFolder;
        private string _certificateName;
        private string _certificatePassword;
        private DateTime _certificateStartDate;
        private DateTime _certificateEndDate;
        private string _appName;
        private AzureEnvironment _azureEnvironment;

        public CreateAzureApplicationScriptParams()
        {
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

        /// <summary>
        /// Defaults to DateTime.MinValue when not set. There is no ordering check against
        /// CertificateEndDate.
        /// </summary>
        public DateTime CertificateStartDate
        {
            get => _certificateStartDate;
            set => _certificateStartDate = value;
        }

        /// <summary>
        /// Like the start date, this stays at DateTime.MinValue until it is assigned.
        /// </summary>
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
        
        /// <summary>
        /// Left at the enum's default value if never assigned.
        /// </summary>
        public AzureEnvironment AzureEnvironment
        {
            get => _azureEnvironment;
            set => _azureEnvironment = value;
        }
    }
}
