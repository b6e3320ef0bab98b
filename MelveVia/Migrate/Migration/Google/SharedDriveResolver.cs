/*
 * Finds a Google shared drive by ID or, failing that, by name, searching as a domain admin on the
 * export or import side. Resolve picks the admin account for the direction and builds a Drive
 * service through a GoogleServiceFactory that is disposed on return. FindSharedDriveById then
 * pages through every shared drive in the domain before matching. An ID match wins, a name match
 * is used only when it is unique, and a null result means nothing matched.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ConfigProvider;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;

namespace MelveVia.Migrate.Migration.Google;

public class SharedDriveResolver : ISharedDriveResolver
{
    private readonly Core.Configuration _configuration;

    /// <summary>
    /// Rejects a null provider; the configuration overload below does no null check.
    /// </summary>
    public SharedDriveResolver(IConfigurationProvider configurationProvider)
    {
        if (configurationProvider == null)
        {
            throw new ArgumentNullException(nameof(configurationProvider));
        }

        _configuration = configurationProvider.GetConfiguration();
    }
    
    public SharedDriveResolver(Core.Configuration configuration)
    {
        _configuration = configuration;
    }

    private static readonly Logger logger = LogManager.GetLogger("GoogleDriveBase");

    public Drive Resolve(string sharedDriveIdOrName, bool export)
    {
        using var googleServiceFactory = new GoogleServiceFactory(_configuration);
        
        // Export searches as GoogleExportAdminName, import as GMailAdminName.
        var adminEmail = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;
        return FindSharedDriveById(_configuration, googleServiceFactory.Drive(adminEmail, export), sharedDriveIdOrName);
    }
    
    private Drive FindSharedDriveById(Core.Configuration configuration, DriveService testDrive, string sharedDriveIdOrName)
    {
        if (string.IsNullOrEmpty(sharedDriveIdOrName))
        {
            throw new ArgumentException("Shared Drive id or name must be provided");
        }
        logger.Debug("Locating Shared Drive as admin with ID/Name: {Id}", sharedDriveIdOrName);
        var drivesRequest = testDrive.Drives.List();
        drivesRequest.Fields = "items(id,kind,name),nextPageToken";
        // Pages hold at most 99 drives, so 250 drives take three calls (99, 99, 52); domain admin
        // access lists drives the admin is not a member of.
        drivesRequest.MaxResults = 99;
        drivesRequest.UseDomainAdminAccess = true;
        DriveList driveResponse;
        var allSharedDrives = new List<Drive>();
        Drive? sharedDrive = null;
        do
        {
            // A null response ends the loop as if this were the last page, keeping the drives
            // gathered so far.
            driveResponse = drivesRequest.ExecuteWithRetry(configuration, behaviour: ReturnBehaviour.Default, callerMemberName: "LocateSharedDrive");
            if (driveResponse != null)
            {
                drivesRequest.PageToken = driveResponse.NextPageToken;
                if (driveResponse.Items != null && driveResponse.Items.Any())
                {
                    foreach (var shrd in driveResponse.Items)
                    {
                        allSharedDrives.Add(shrd);
                    }
                }
            }
            else
            {
                drivesRequest.PageToken = null;
            }
        } while (!string.IsNullOrEmpty(drivesRequest.PageToken));
        logger.Debug("Found {AllSharedDrivesCount} Shared Drives", allSharedDrives.Count);
        //We need to match the ID
        sharedDrive = allSharedDrives.FirstOrDefault(s =>
                s.Id == sharedDriveIdOrName);
        if (sharedDrive == null)
        {
            //Not found by id, maybe we can match by name
            logger.Debug("Not found Shared Drive by ID, trying with name");
            // Names need not be unique, so every match is collected; two or more throw rather than
            // pick one.
            var shrdByName = allSharedDrives.Where(s =>
                    s.Name == sharedDriveIdOrName)
                .ToList();
            if (shrdByName.Count > 1)
            {
                throw new GoogleExporterException(
                    $"More than one Shared Drive with the name '{sharedDriveIdOrName}' was found, unable to match. Try specifying the ID.");
            }
            else if (shrdByName.Count > 0)
            {
                sharedDrive = shrdByName.First();
            }
        }
        // Null when neither the ID nor the name matched.
        return sharedDrive;
    }
}
