using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for getting structured location of files on a folder level
    /// </summary>
    public interface IStorageLocationManager
    {
        /// <summary>
        /// Gets the folder where common data by all applications are going to be stored.
        /// Local path.
        /// </summary>
        /// <returns></returns>
        string GetCommonApplicationFolder();

        /// <summary>
        /// Gets the root folder where customer related data will be stored.
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        string GetCustomerRootFolder(Guid customerId);

        /// <summary>
        /// Gets the root folder where project related data will be stored.
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        string GetProjectRootFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets a definitive configuration filename for a given date
        /// </summary>
        /// <param name="dateTime">configuration start date</param>
        /// <returns></returns>
        string BuildConfigurationFileNameByDate(DateTime dateTime);
        /// <summary>
        /// Gets the folder where configuration data will be stored.
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        string GetConfigurationFolder(Guid customerId, string applicationName);

        /// <summary>
        /// GetConfigurationFilePath
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <param name="startData"></param>
        /// <returns></returns>
        string GetConfigurationFilePath(Guid customerId, string applicationName, DateTime startData);

        /// <summary>
        /// GetConfigurationFilePath
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <param name="configurationFileName"></param>
        /// <returns></returns>
        string GetConfigurationFilePath(
            Guid customerId,
            string applicationName,
            string configurationFileName);

        /// <summary>
        /// Gets the structured location of migration data across all migration configurations
        /// </summary>
        /// <returns></returns>
        string GetCommonMigrationDataFolder();

        /// <summary>
        /// Gets the folder where all history related files are going to be stored.
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        string GetHistoryDataFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the folder where all static generated reports are going to be stored.
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        string GetStaticDataFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the temporary upload files folder
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        string GetUploadFilesFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the archive files location
        /// </summary>
        /// <param name="archiveId"></param>
        /// <param name="createDir"></param>
        /// <returns></returns>
        string GetArchivesFolder(int archiveId, bool createDir = false);

        /// <summary>
        /// Returns application temp folder. If folder doesn't exists
        /// it is going to be created.
        /// </summary>
        /// <param name="generateSubDirectory"></param>
        /// <returns></returns>
        string GetTempFolder(bool generateSubDirectory = true);

        /// <summary>
        /// Deletes file from a specified path
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        bool DeleteFile(string file);

        /// <summary>
        /// Cleans up temporary files.
        /// </summary>
        /// <param name="hoursCreatedAgo">Files created certan hours ago</param>
        void CleanUpTemporaryFiles(int hoursCreatedAgo = 120);
        /// <summary>
        /// Gets the folder for global settings
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        string GetDomainRootFolder(string domain);

        /// <summary>
        /// Gets the folder for global settings including the root diretory path
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        string GetDomainRootFolderPath(string domain);

        /// <summary>
        /// Get Domain History folder
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        string GetDomainHistoryFolder(string domain);

        /// <summary>
        /// Get domain statistic folder
        /// </summary>
        /// <param name="domain">Domain</param>
        /// <returns></returns>
        string GetDomainStatisticsFolder(string domain);

        /// <summary>
        /// Returns customer's files folder. If folder doesn't exists
        /// it is going to be created.
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        string GetFilesFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Returns customer's EnvironmentScanReport folder. If folder doesn't exists it will be created
        /// </summary>
        /// <param name="customerId">Customer ID</param>
        /// <param name="applicationName">Application Name</param>
        /// <returns>EnvironmentScanReport folder path</returns>
        string GetEnvironmentScanReportFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Returns customer's temporary migration files folder. If folder doesn't exists it will be created
        /// </summary>
        /// <param name="customerId">Customer ID</param>
        /// <param name="applicationName">Application Name</param>
        /// <returns>Migration files temporary folder path</returns>
        string GetMigrationFileTemporaryFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Returns customer's EnvironmentScanReport history folder. If folder doesn't exists it will be created
        /// </summary>
        /// <param name="customerId">Customer ID</param>
        /// <param name="applicationName">Application Name</param>
        /// <returns></returns>
        string GetEnvironmentScanReportHistoryFolder(Guid customerId, string applicationName);

        /// <summary>
        /// Gets the customer's Failed items report files folder where failed items csv reports are stored
        /// </summary>
        /// <param name="domain">Domain</param>
        /// <param name="configurationId">Configuration id</param>
        /// <returns></returns>
        string GetFailedItemRootFolder(string domain, string configurationId);
    }
}
