/*
 * Builds the program's local folder layout under the machine-wide CommonApplicationData folder and
 * creates each directory on demand. Paths nest as MigrationService, then customer id, then
 * application name, then a subfolder, while domain archives sit under MigrationService/Domains.
 * Every getter composes its path from the getter one level up, so each call re-checks and creates
 * any missing level. The class also builds configuration file names, hands out random temp
 * folders, clears out old temp folders and deletes single files.
 */
using MelveVia.Migrate.Common;
using System;
using System.IO;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.StorageLocationManager
{
    public partial class StorageLocationManager : IStorageLocationManager
    {
        #region Public Fields

        public const string CONFIGURATION_FOLDER_NAME = "Configurations";
        public const string COMMON_FOLDER_NAME = "MigrationService";
        public const string DATA_FOLDER_NAME = "Data";
        /// <summary>
        /// The escaped braces produce the literal text configuration_{0}, which string.Format fills
        /// in BuildConfigurationFileNameByDate.
        /// </summary>
        public const string CONFIGURATION_FILE_NAME_TEMPLATE = $"configuration_{{0}}";
        public const string CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME = "Fabrikam Labs";
        public const string FILES_DIRECTORY_NAME = "Files";
        public const string FILES_FILE_NAME = "UploadedFiles";
        public const string STATICDATA_FILE_DIRECTORY = "StaticData";
        public const string STATICDATA_FILE_NAME = "StaticData";
        public const string HISTORY_DATA_FOLDER_NAME = "History";
        public const string TEMP_FOLDER_NAME = "Temp";
        public const string DOMAIN_ARCHIVE_SUBFOLDER_NAME = "Domains";
        public const string TRACKING_SUBFOLDER_NAME = "Tracking";
        public const string STATISTICS_SUBFOLDER_NAME = "Statistics";
        public const string REPORTS_DIRECTORY_NAME = "Reports";
        public const string REPORTS_HISTORY_DIRECTORY_NAME = "ReportsHistory";

        #endregion Public Fields

        #region Private Fields

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(StorageLocationManager));

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Returns the MigrationService folder inside CommonApplicationData, creating it when
        /// absent.
        /// </summary>
        public string GetCommonApplicationFolder()
        {
            return CreateDirectoryIsRequired(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), COMMON_FOLDER_NAME));
        }

        /// <summary>
        /// Gets customer specific storage location root
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public string GetCustomerRootFolder(Guid customerId)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetCommonApplicationFolder(), customerId.ToString()));
        }

        /// <summary>
        /// Gets the root storage location for a customer and an application
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public string GetProjectRootFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetCustomerRootFolder(customerId), applicationName));
        }

        /// <summary>
        /// Build the configuration file by date
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public string BuildConfigurationFileNameByDate(DateTime dateTime)
        {
            // The name is "configuration_" followed by the day-month-year date with dashes, an
            // underscore and the 24-hour hour and minute with no separator. Minutes are the finest
            // unit, so two names built within the same minute are identical.
            return string.Format(CONFIGURATION_FILE_NAME_TEMPLATE, string.Format("{0}_{1}", dateTime.ToString("dd-MM-yyyy"), dateTime.ToString("HHmm")));
        }

        public string GetConfigurationFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), CONFIGURATION_FOLDER_NAME));
        }

        /// <summary>
        /// Gets the configuration path file
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <param name="startData"></param>
        /// <returns></returns>
        public string GetConfigurationFilePath(Guid customerId, string applicationName, DateTime startData)
        {
            return Path.Combine(
                CreateDirectoryIsRequired(GetConfigurationFolder(customerId, applicationName)),
                BuildConfigurationFileNameByDate(startData));
        }

        /// <summary>
        /// Combines the configuration folder with a caller-supplied file name used as given.
        /// </summary>
        public string GetConfigurationFilePath(Guid customerId, string applicationName, string configurationFileName)
        {
            return Path.Combine(
                CreateDirectoryIsRequired(GetConfigurationFolder(customerId, applicationName)),
                configurationFileName);
        }

        /// <summary>
        /// Resolves to MigrationService/Data/StaticData, which is shared by all customers.
        /// </summary>
        public string GetCommonMigrationDataFolder()
        {
            return CreateDirectoryIsRequired(Path.Combine(Path.Combine(GetCommonApplicationFolder(), DATA_FOLDER_NAME), STATICDATA_FILE_DIRECTORY));
        }

        public string GetHistoryDataFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), HISTORY_DATA_FOLDER_NAME));
        }

        public string GetStaticDataFolder(Guid customerId, string applicationName)
        {
            // Uses STATICDATA_FILE_NAME as the folder name under the project root.
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), STATICDATA_FILE_NAME));
        }

        public string GetUploadFilesFolder(Guid customerId, string applicationName)
        {
            // The folder is named after FILES_FILE_NAME, which is not the same as the folder
            // returned by GetFilesFolder.
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), FILES_FILE_NAME));
        }

        /// <summary>
        /// With generateSubDirectory true, each call returns a new folder named by a fresh GUID
        /// under MigrationService/Temp. With false, it returns the shared Temp root.
        /// </summary>
        public string GetTempFolder(bool generateSubDirectory = true)
        {
            var tempDirectory = Path.Combine(GetCommonApplicationFolder(), TEMP_FOLDER_NAME);
            if (generateSubDirectory)
            {
                // This makes it random
                tempDirectory = Path.Combine(tempDirectory, Guid.NewGuid().ToString());
            }
            return CreateDirectoryIsRequired(tempDirectory);
        }

        public string GetDomainRootFolder(string domain)
        {
            return CreateDirectoryIsRequired(Path.Combine(Path.Combine(GetCommonApplicationFolder(), DOMAIN_ARCHIVE_SUBFOLDER_NAME), domain));
        }

        /// <summary>
        /// Builds the same path as GetDomainRootFolder but never creates the directory.
        /// </summary>
        public string GetDomainRootFolderPath(string domain)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                COMMON_FOLDER_NAME, DOMAIN_ARCHIVE_SUBFOLDER_NAME, domain);
        }

        public string GetDomainHistoryFolder(string domain)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetDomainRootFolder(domain), HISTORY_DATA_FOLDER_NAME));
        }

        /// <summary>
        /// The tracking folder is nested per domain and then per configuration id.
        /// </summary>
        public string GetFailedItemRootFolder(string domain, string configurationId)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetDomainRootFolder(domain), TRACKING_SUBFOLDER_NAME, configurationId));
        }

        /// <summary>
        /// Deletes, with all their contents, the Temp subfolders whose local creation time is at
        /// least hoursCreatedAgo hours old. The default of 120 hours is five days, and zero removes
        /// every subfolder. One try covers the whole loop, so the first failed delete ends the pass
        /// and is only logged.
        /// </summary>
        public void CleanUpTemporaryFiles(int hoursCreatedAgo = 120)
        {
            try
            {
                DirectoryInfo info = new(GetTempFolder(false));

                foreach (var directory in info.GetDirectories())
                {
                    // Refreshes the cached directory information before reading the creation time.
                    directory.Refresh();
                    if (directory.CreationTime.AddHours(hoursCreatedAgo) <= DateTime.Now)
                    {
                        directory.Delete(true);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to clean up old temporary files");
            }
        }

        public string GetDomainStatisticsFolder(string domain)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetDomainRootFolder(domain), STATISTICS_SUBFOLDER_NAME));
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file or a failed
        /// delete, which is logged, returns false, and no exception reaches the caller.
        /// </summary>
        public bool DeleteFile(string file)
        {
            var result = false;

            if (File.Exists(@file))
            {
                try
                {
                    File.Delete(@file);
                    result = true;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Delete File {0}", file);
                }
            }

            return result;
        }

        public string GetFilesFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), FILES_DIRECTORY_NAME));
        }

        public string GetEnvironmentScanReportFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), REPORTS_DIRECTORY_NAME));
        }

        public string GetEnvironmentScanReportHistoryFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), REPORTS_HISTORY_DIRECTORY_NAME));
        }

        public string GetMigrationFileTemporaryFolder(Guid customerId, string applicationName)
        {
            return CreateDirectoryIsRequired(Path.Combine(GetProjectRootFolder(customerId, applicationName), TEMP_FOLDER_NAME));
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Returns the same path it was given. Directory.CreateDirectory also creates any missing
        /// parent folders, so callers can pass a path several levels deep.
        /// </summary>
        protected static string CreateDirectoryIsRequired(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        #endregion Protected Methods
    }
}
