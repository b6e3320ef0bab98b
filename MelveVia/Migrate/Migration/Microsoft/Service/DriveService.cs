/*
 * Reads drive items from Microsoft Graph and waits synchronously for each request. Single files
 * are fetched by drive and item id, given either as two strings or as one "drive|item" string that
 * is split and passed to the two-string overload. Office files are listed by running a delta query
 * from the drive root. Its pages are followed one at a time, deleted entries are skipped, and only
 * the items that the Office file type detector recognises are yielded.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Office365LinkParser;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.SharePoint.Client;

namespace MelveVia.Migrate.Migration.Microsoft.Service;

internal sealed class DriveService(IGraphConfigurationResolver config, GraphService graphService) : GraphBaseService(config, graphService), IDrivesService
{
    #region Methods

    public DriveItem GetFileInformation(string driveId, string driveItemId)
    {
        ThrowIf.Argument.IsEmpty(driveId);
        ThrowIf.Argument.IsEmpty(driveItemId);

        // Each request carries a retry option whose log label holds both ids, so a failing retry
        // can be traced to its item.
        return TaskHelper.ExecuteSyncTask(async() =>
        {
            var caller = await GraphService.Application.Drives[driveId].Items[driveItemId].GetAsync(configuration => {
                configuration.Options = [GraphService.RetryHandlerOption($"{nameof(GetFileInformation)}: DriveId: {driveId}, DriveItemId: {driveItemId}")];
            });
            return caller;
        });
    }

    /// <summary>
    /// Get file information as drive item from the file. Expects {drive-id}|{item-id}
    /// </summary>
    /// <exception cref="ArgumentException"></exception>
    public DriveItem GetFileInformation(string value)
    {
        ThrowIf.Argument.IsEmpty(value);

        // Exactly one separator is required. "d1|i1" passes, while "d1i1" and "d1|i1|x" throw
        // here. "|i1" passes this check and splits into an empty drive id, which is then handed to
        // the two-string overload's own checks.
        if(value.Count(x=> x == '|') != 1)
        {
            throw new ArgumentException("Value format is not valid");
        }

        var values = value.Split('|');

        return GetFileInformation(values[0], values[1]);
    }

    /// <summary>
    /// Because this is an iterator method, the argument check and the first request run only when
    /// enumeration starts, not when the method is called. Later pages are requested lazily as the
    /// caller reads on.
    /// </summary>
    public IEnumerable<DriveItem> EnumerateOfficeFiles(string driveId)
    {
        ThrowIf.Argument.IsEmpty(driveId);

        // A delta query from "root" with no token lists the whole drive, not only recent changes.
        var eventsResponse = TaskHelper.ExecuteSyncTask(async () =>
        {
            var deltaResponse = await GraphService.Application.Drives[driveId].
                Items["root"] // You have to pass root string if nothing to track the changes
                .Delta.GetAsDeltaGetResponseAsync(configuration => {
                    configuration.Options = [GraphService.RetryHandlerOption($"{nameof(EnumerateOfficeFiles)} DriveId: {driveId}")];
                    // These selected fields include the ones that the later deleted check and the
                    // Office type detection read from each item.
                    configuration.QueryParameters.Select = [
                        "name",
                        "id",
                        "parentReference",
                        "fileSystemInfo",
                        "deleted",
                            "sharepointIds",
                        "file",
                        "size",
                        "videoSource",
                        "createdBy"];
                });

            return deltaResponse;
        });

        // The loop also ends at once if the first response or its value list is null.
        while (eventsResponse?.Value != null)
        {
            // On each element, check if it is a file with extension Office
            foreach (var item in eventsResponse.Value)
            {
                // Delta results include tombstones for removed items, and these carry the Deleted
                // facet, so they are passed over.
                if (item.Deleted != null)
                {
                    continue;
                }
                if (OfficeFileTypeDetector.Detect(item) != OfficeFileType.None)
                {
                    yield return item;
                }
            }
            // Get next page
            if (!String.IsNullOrEmpty(eventsResponse.OdataNextLink))
            {

                // WithUrl sends the request to the server-supplied next link, so the paging state
                // comes from that URL instead of from a new query.
                eventsResponse = TaskHelper.ExecuteSyncTask(async () =>
                {
                    var deltaResponse = await GraphService.Application.Drives[driveId].
                        Items["root"] // You have to pass root string if nothing to track the changes
                        .Delta.WithUrl(eventsResponse.OdataNextLink).GetAsDeltaGetResponseAsync(configuration => {
                            configuration.Options = [GraphService.RetryHandlerOption($"{nameof(EnumerateOfficeFiles)} DriveId: {driveId} (next page)")];
                        });

                    return deltaResponse;
                }
                );
            }
            else
            {
                break;
            }
        }
    }

    #endregion
}
