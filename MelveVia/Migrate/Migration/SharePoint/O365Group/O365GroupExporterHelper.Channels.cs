using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using O365GroupHelper = global::MelveVia.Migrate.Migration.SharePoint.Common.O365GroupHelper;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    /// <summary>
    /// The per-channel half of the group export: the record of where a channel's files live, and
    /// the export of those files into the drive of the channel's Google space.
    /// </summary>
    public partial class O365GroupExporterHelper
    {
        // The package limits the other channel-file exports use (ExchangeWsUserExporter).
        private const long SpaceDriveMaxPackageSize = 262144000L;
        private const int SpaceDriveMaxPackageItems = 250;

        /// <summary>
        /// Records the channel's files location (the team site, or the private channel's own site)
        /// for the channel-file export and the path manager. The channel is migrated unless that
        /// record cannot be stored; a channel whose files site is not known gets no record (the
        /// channel-file export would stop at its empty address) and is still migrated.
        /// <paramref name="displayName"/> is the name the channel's space and drive are named
        /// after.
        /// </summary>
        private bool ProcessGroupMemberAndChannels(InternalO365Group group, ChannelModel channel, bool isPrivateChannel, out string displayName)
        {
            displayName = channel.DisplayName;
            var sourceWebUrl = isPrivateChannel ? GetChannelFilesUrl(group, channel) : group.SharePointUrl;
            if (string.IsNullOrEmpty(sourceWebUrl))
            {
                _logger.Debug("Channel {0} {1} has no files site", channel.Id, displayName);
                return true;
            }

            var userId = _userConfiguration.ImportName;
            return new ChannelFileSystemInfoHelper(_configuration, userId).AddUpdateChannel(new InternalChannelFileSystemInfo(_configuration, userId)
            {
                Id = channel.Id,
                DisplayName = displayName,
                Description = channel.Description ?? string.Empty,
                SourceWebUrl = sourceWebUrl,
                IsSharedOrPrivate = isPrivateChannel,
                IsPrimary = channel.IsPrimary,
                CreatedDateTime = channel.CreatedDateTime,
            });
        }

        /// <summary>
        /// Exports the files of the channel's site with the channel's values, which the import
        /// monitor reads to name the space's drive. The team site goes with the primary channel
        /// (all standard channels share it), a private channel's site with that channel. A team
        /// whose files folder cannot be found has no drive: CanCreateDrive is then false and no
        /// files are exported.
        /// </summary>
        private void ProcessSpaceChannelExport(InternalO365Group group, string displayName, bool isPrivateChannel, ChannelModel channel)
        {
            var filesUrl = GetChannelFilesUrl(group, channel);
            var canCreateDrive = !string.IsNullOrEmpty(filesUrl);
            if (!isPrivateChannel)
            {
                SetCanCreateDrive(canCreateDrive);
            }

            if (!canCreateDrive || !_userConfiguration.ProcessDocuments || (!isPrivateChannel && !channel.IsPrimary))
            {
                return;
            }

            var siteUrl = isPrivateChannel ? O365GroupHelper.GetSafePrivateSiteUrl(filesUrl) : group.SharePointUrl;
            var keyValues = new Dictionary<string, object>
            {
                ["ChannelIdKey"] = channel.Id,
                ["ChannelNameKey"] = displayName,
                ["GroupId"] = siteUrl,
                ["CanCreateDrive"] = canCreateDrive,
            };

            _exportManager.UpdateStatus("Processing Documents...", MigrationState.Processing);
            var factory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, Direction.Export));
            var reader = factory.CreateOneDriveServiceReader(_configuration, _userConfiguration.ImportName, siteUrl, false, true);
            var batchManager = factory.CreateExportBatchManager(_userConfiguration, SpaceDriveMaxPackageSize, SpaceDriveMaxPackageItems);
            // The exporter hands its key values on only when it has a destination address: the site
            // stands in for it, as it does under "GroupId".
            factory.CreateOneDriveExporter(_userConfiguration, _exportManager, reader, _importMonitor, batchManager, GetFailedItemManager(), siteUrl, isPrivateChannel)
                .Process(keyValues);
        }

        private string GetChannelFilesUrl(InternalO365Group group, ChannelModel channel)
        {
            try
            {
                return _graphService.Teams.GetChannelFileSystemInfo(group.GroupId, channel.Id)?.WebUrl;
            }
            catch (System.Exception e)
            {
                _logger.Warn(e, "Files folder of channel {0} {1} could not be read", channel.Id, channel.DisplayName);
                return null;
            }
        }
    }
}
