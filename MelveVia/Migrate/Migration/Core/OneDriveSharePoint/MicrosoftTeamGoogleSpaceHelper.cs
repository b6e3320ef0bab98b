namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint;

/// <summary>
/// Rules shared by the Teams-to-Spaces export and import.
/// </summary>
public static partial class MicrosoftTeamGoogleSpaceHelper
{
    /// <summary>
    /// The primary (General) channel first, then the others in the order they were created, so
    /// that the export and the finalizing import walk the channels alike.
    /// </summary>
    public static List<ChannelModel> OrderChannels(List<ChannelModel> channels)
    {
        return channels == null
            ? []
            : channels.OrderByDescending(c => c.IsPrimary).ThenBy(c => c.CreatedDateTime ?? DateTimeOffset.MinValue).ToList();
    }
}
