/*
 * Resolves a sharing link to the drive item it points at through the Microsoft Graph shares
 * endpoint, waiting synchronously for the answer. The link is encoded into a share identifier
 * first, and only a small set of item fields is requested.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Office365LinkParser;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph;
using Microsoft.Graph.Models;

internal sealed class SharesService(IGraphConfigurationResolver config, GraphService graphService) : GraphBaseService(config, graphService), ISharesService
{
    #region Methods

    public DriveItem GetSharedDriveItem(string sharingLink)
    {
        ThrowIf.Argument.IsEmpty(sharingLink);

        // The shares endpoint is addressed by this encoded identifier, not by the raw link.
        var shareId = SharingLinkEncoder.Encode(sharingLink);

        // Retry logging is labelled with a fingerprint of the link instead of the link itself.
        var logHandler = "SharingLink: " + StringUtil.Fingerprint(sharingLink);

        return TaskHelper.ExecuteSyncTask(async () =>
        {
            var caller = await GraphService.Application.Shares[shareId].DriveItem
            .GetAsync(configuration => {
                configuration.Options = [GraphService.RetryHandlerOption(logHandler)];
                // Only these four properties are requested, so any other property of the returned
                // item, such as size, stays null.
                configuration.QueryParameters.Select = [
                    "name",
                "id",
                    "parentReference",
                    "file"
                    ];
                });
            return caller;
        });
    }
    #endregion
}
