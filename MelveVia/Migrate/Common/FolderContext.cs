namespace MelveVia.Migrate.Common;

public class FolderContext
{
    #region Members

    public const string CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME = "Northwind Data Services";
    public const string AUTH_CACHE = "auth-cache";
    /// <summary>
    /// Prefix in auth cache file names, for example "e5-auth-cache.db3".
    /// </summary>
    public const string ENCRYPTED_DB_VERSION = "e5-";

    #endregion

    #region Fields and Variables

    /// <summary>
    ///     NLog Logger for this class
    /// </summary>
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("FolderContext");

    /// <summary>
    ///     Special folders used for each storage location
    /// </summary>
    private static readonly Dictionary<StorageLocation, Environment.SpecialFolder> _storageLocationFolders = new()
    {
        { StorageLocation.ApplicationData, Environment.SpecialFolder.ApplicationData },
        { StorageLocation.LocalApplicationData, Environment.SpecialFolder.LocalApplicationData },
        { StorageLocation.CommonApplicationData, Environment.SpecialFolder.CommonApplicationData }
    };

    /// <summary>
    ///     Root directory
    /// </summary>
    private string _storageRootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
        $"{Path.DirectorySeparatorChar}{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}{Path.DirectorySeparatorChar}";

    #endregion

    #region Properties

    /// <summary>
    /// Built in the constructor after the root is set, so it sees the final root folder.
    /// </summary>
    public DatabaseParams Database { get; private set; }

    #endregion

    #region Constructors and Destructors

    /// <summary>
    ///     Creates a FolderContext object which contains the information on where data will be stored for this
    ///     configuration
    /// </summary>
    /// <param name="storageLocation">The location where the data will be stored across the Windows operating system</param>
    /// <param name="storageFolder">If defined, will force the data to be stored in this folder</param>
    public FolderContext(StorageLocation storageLocation, string storageFolder)
    {
        SetStorageRootFolder(storageLocation, storageFolder);
        Database = new DatabaseParams(this);
    }

    #endregion

    #region Public Methods

    /// <summary>
    ///     Deletes the files in the Files and Uploads folders of every nested directory whose name is a GUID,
    ///     inside every directory of the base folder whose name is a GUID.
    /// </summary>
    public void CleanFilesUploads()
    {
        // Only GUID-named folders two levels deep are touched; everything else under the root is
        // left alone. Throws if the root does not exist.
        foreach (string dirName in Directory.GetDirectories(GetBaseFolder()))
        {
            if (Guid.TryParse(GetDirectoryName(dirName), out var _))
            {
                foreach (string nestedDir in Directory.GetDirectories(dirName))
                {
                    //now cleanup the files folder in the nested directory
                    if (Guid.TryParse(GetDirectoryName(nestedDir), out var _))
                    {
                        CleanFilesFolder(nestedDir, "Files");
                        CleanFilesFolder(nestedDir, "Uploads");
                    }
                }
            }
        }
    }

    private static void CleanFilesFolder(string directory, string filesFolder)
    {
        var filesDirectory = $"{directory}{Path.DirectorySeparatorChar}{filesFolder}";
        if (Directory.Exists(filesDirectory))
        {
            // Deletes only files at the top of the folder; subfolders and their contents stay.
            SafeFileUtils.RemoveFileSafe(Directory.GetFiles(filesDirectory));
        }
    }

    /// <summary>
    /// Gets the static directory for the storageRootFolder with the application name appended
    /// </summary>
    /// <param name="appName">OAuth configuration Name</param>
    /// <returns>
    /// "StorageLocation\\OAuthConfigurationName\\Static\\"
    /// </returns>
    public string GetStaticFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}{StaticFolderPart}";
    }

    /// <summary>
    /// dateTime is used as given, with no checks, and becomes one folder name under Results.
    /// </summary>
    public string GetResultsFolder(string appName, string dateTime)
    {
        return GetBaseResultsFolder(appName) + dateTime + Path.DirectorySeparatorChar;
    }

    public string GetAuthCacheFileName(string appName, string prefix = ENCRYPTED_DB_VERSION)
    {
        return GetStaticFolder(appName) + prefix + AUTH_CACHE + ".db3";
    }

    /// <summary>
    ///     Gets the temp file directory for the storageRootFolder with the application name appended
    /// </summary>
    /// <param name="appName">OAuth configuration Name</param>
    /// <returns>
    ///     "StorageLocation\\OAuthConfigurationName\\Temp\\"
    /// </returns>
    public string GetTempFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}{TempFolderPart}";
    }

    public string GetTempFileName(string appName)
    {
        string tempFile = GetTempFolder(appName) + Guid.NewGuid();
        // Retries in the unlikely case a GUID name already exists. The file itself is not created,
        // so two callers could still pick the same name.
        while (File.Exists(tempFile))
        {
            tempFile = GetTempFolder(appName) + Guid.NewGuid();
        }

        return tempFile;
    }

    /// <summary>
    ///     Returns the directory for the specified OAuthConfiguration name.
    /// </summary>
    /// <param name="appName">OAuth configuration Name</param>
    /// <returns>
    ///     "StorageLocation\\OAuthConfigurationName\\"
    /// </returns>
    public string GetApplicationFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}";
    }

    /// <summary>
    /// Get the Resource folder for the installed application
    /// </summary>
    /// <returns>
    /// "StorageLocation\\Resources\\"
    /// </returns>
    public string GetResourcesFolder()
    {
        return $"{_storageRootFolder}Resources{Path.DirectorySeparatorChar}";
    }

    public string GetDomainHistoryFolder(string domainName)
    {
        // Domain paths always sit under CommonApplicationData and ignore the configured storage
        // location and custom folder.
        string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + $"{Path.DirectorySeparatorChar}{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}{Path.DirectorySeparatorChar}";
        return $"{baseFolder}{DomainsFolderPart}{domainName}{Path.DirectorySeparatorChar}{HistoryFolderPart}";
    }

    public string GetDomainFailedItemFolder(string domainName, string configurationId)
    {
        string baseFolder = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}{Path.DirectorySeparatorChar}{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}{Path.DirectorySeparatorChar}";
        return $"{baseFolder}{DomainsFolderPart}{domainName}{Path.DirectorySeparatorChar}{FailedItemsFolderPart}{configurationId}{Path.DirectorySeparatorChar}";
    }

    public string GetDomainFailedItemFileFolder(string domainName)
    {
        string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + $"{Path.DirectorySeparatorChar}{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}{Path.DirectorySeparatorChar}";
        // Unlike the other domain paths, this one has no trailing separator.
        return $"{baseFolder}{FailedItemFilesFolderPart}{domainName}";
    }

    public string GetDomainStaticFolder(string domainName)
    {
        string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + $"{Path.DirectorySeparatorChar}{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}{Path.DirectorySeparatorChar}";
        return $"{baseFolder}{DomainsFolderPart}{domainName}{Path.DirectorySeparatorChar}{StaticFolderPart}";
    }

    /// <summary>
    ///     Gets the history directory for the storageRootFolder with the application name appended
    /// </summary>
    /// <param name="appName">OAuth configuration Name</param>
    /// <returns>
    ///     "StorageLocation\\OAuthConfigurationName\\History\\"
    /// </returns>
    public string GetHistoryFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}{HistoryFolderPart}";
    }    

    /// <summary>
    ///     Gets the data directory for the storageRootFolder with the application name appended
    /// </summary>
    /// <param name="appName">OAuth configuration Name</param>
    /// <returns>
    ///     "StorageLocation\\OAuthConfigurationName\\Data\\"
    /// </returns>
    public string GetDataFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}{DataFolderPart}";
    }

    /// <summary>
    ///     Gets the Base results directory for the storageRootFolder with the application name appended
    /// </summary>
    /// <param name="appName">OAuth configuration Name</param>
    /// <returns>
    ///     "StorageLocation\\OAuthConfigurationName\\Results\\"
    /// </returns>
    public string GetBaseResultsFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}{ResultsFolderPart}";
    }

    public string GetBaseMigrationReadinessScanResultsFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}{MigrationReadinessScanPart}";
    }

    public string GetMigrationReadinessScanResultsFolder(string appName, DateTime dateTime)
    {
        // No trailing separator; the 14-digit stamp becomes the folder name, for example
        // 20240101093000.
        return GetBaseMigrationReadinessScanResultsFolder(appName) + $"{dateTime:yyyyMMddHHmmss}";
    }

    public string GetBaseDriveScanResultsFolder(string appName)
    {
        return $"{_storageRootFolder}{appName}{Path.DirectorySeparatorChar}{DriveScanPart}";
    }

    public string GetDriveScanResultsFolder(string appName, DateTime dateTime)
    {
        return GetBaseDriveScanResultsFolder(appName) + $"{dateTime:yyyyMMddHHmmss}";
    }

    public static string DataFolderPart => $"Data{Path.DirectorySeparatorChar}";
    public static string StaticFolderPart => $"Static{Path.DirectorySeparatorChar}";
    public static string HistoryFolderPart => $"History{Path.DirectorySeparatorChar}";
    public static string FailedItemsFolderPart => $"FailedItems{Path.DirectorySeparatorChar}";
    public static string FailedItemFilesFolderPart => $"FailedItemFiles{Path.DirectorySeparatorChar}";
    public static string ResultsFolderPart => $"Results{Path.DirectorySeparatorChar}";
    public static string TempFolderPart => $"Temp{Path.DirectorySeparatorChar}";
    public static string MigrationReadinessScanPart => $"ReadinessScan{Path.DirectorySeparatorChar}";
    public static string DomainsFolderPart => $"Domains{Path.DirectorySeparatorChar}";
    public static string DriveScanPart => $"DriveScan{Path.DirectorySeparatorChar}";

    public static string EnvironmentScanRootFolderPart =>
        $"EnvironmentScanReport{Path.DirectorySeparatorChar}";

    public static string EnvironmentScanDataFolderPart => $"EnvironmentScanReport{Path.DirectorySeparatorChar}Data{Path.DirectorySeparatorChar}";

    public static string EnvironmentScanHistoryFolderPart =>
        $"History{Path.DirectorySeparatorChar}EnvironmentScanReport{Path.DirectorySeparatorChar}";

    public static string EnvironmentScanStatisticsFolderPart =>
        $"EnvironmentScanReport{Path.DirectorySeparatorChar}Statistics{Path.DirectorySeparatorChar}";

    public string GetEnvironmentScanDataFolder(string appName)
    {
        return GetApplicationFolder(appName) + EnvironmentScanDataFolderPart;
    }

    public string GetEnvironmentScanRootFolder(string appName)
    {
        return GetApplicationFolder(appName) + EnvironmentScanRootFolderPart;
    }

    public string GetEnvironmentScanHistoryFolder(string appName)
    {
        return GetApplicationFolder(appName) + EnvironmentScanHistoryFolderPart;
    }

    public string GetEnvironmentScanStatisticsFolder(string appName)
    {
        return GetApplicationFolder(appName) + EnvironmentScanStatisticsFolderPart;
    }

    public string GetBaseFolder()
    {
        return _storageRootFolder;
    }

    public void ClearTempFolder(string appName)
    {
        // Throws if the temp folder does not exist.
        SafeFileUtils.RemoveFileSafe(Directory.GetFiles(GetTempFolder(appName)));
    }

    internal static string GetDirectoryName(string dirName)
    {
        // Takes the last path segment; a path ending with a separator gives an empty string and
        // fails the GUID check.
        return Path.GetFileName(dirName);
    }

    #endregion

    #region Private Methods

    private void SetStorageRootFolder(StorageLocation storageLocation, string storageFolder)
    {
        // Special-folder locations ignore storageFolder and get the root folder created. A
        // creation failure is only logged.
        if (_storageLocationFolders.ContainsKey(storageLocation))
        {
            string specialFolder = Environment.GetFolderPath(_storageLocationFolders[storageLocation]);
            _storageRootFolder = Path.Combine(specialFolder, CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME);

            try
            {
                if (!Directory.Exists(_storageRootFolder))
                {
                    Directory.CreateDirectory(_storageRootFolder);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed Checking or Creating directory: {AppDataFolder}", _storageRootFolder);
            }
        }
        else if (storageLocation == StorageLocation.OtherFolder)
        {
            if (string.IsNullOrEmpty(storageFolder))
            {
                throw new ArgumentException(
                    "A folder location must be specified when using 'Other Folder' for 'Storage Location'",
                    nameof(storageFolder));
            }

            // A custom folder is used as given and is not created here.
            _storageRootFolder = storageFolder;
        }

        // Every path builder appends names directly to the root, so the trailing separator is
        // required.
        if (!_storageRootFolder.EndsWith(Path.DirectorySeparatorChar))
        {
            _storageRootFolder = $"{_storageRootFolder}{Path.DirectorySeparatorChar}";
        }
    }

    #endregion
}
