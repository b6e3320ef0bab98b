namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint;

/// <summary>
/// The values of a Teams channel that the import of its messages into a Google space reads from
/// the export's key values: "ChannelIdKey" and "ChannelNameKey" (as the conversation-document
/// import reads them), "GroupId" (the team's site address, as the Exchange import reads it) and
/// "CanCreateDrive".
/// </summary>
public sealed class MicrosoftChannelValues
{
    public string ChannelId { get; init; }

    public string ChannelName { get; init; }

    /// <summary>The space's display name: the import user and the channel's name (as ImportSpaceMessageBuilder builds it).</summary>
    public string SpaceDisplayName { get; init; }

    public string SiteUrl { get; init; }

    public bool? CanCreateDrive { get; init; }
}

public static partial class MicrosoftTeamGoogleSpaceHelper
{
    /// <summary>The channel's values, or null when the key values name no channel.</summary>
    public static MicrosoftChannelValues GetMicrosoftChannelValues(Dictionary<string, object> keyValues, string importName)
    {
        if (keyValues == null || !keyValues.TryGetValue("ChannelIdKey", out var channelId) || channelId == null)
        {
            return null;
        }

        keyValues.TryGetValue("ChannelNameKey", out var channelName);
        keyValues.TryGetValue("GroupId", out var siteUrl);
        keyValues.TryGetValue("CanCreateDrive", out var canCreateDrive);
        return new MicrosoftChannelValues
        {
            ChannelId = channelId.ToString(),
            ChannelName = channelName?.ToString(),
            SpaceDisplayName = $"{importName}_{channelName}",
            SiteUrl = siteUrl?.ToString(),
            CanCreateDrive = canCreateDrive == null ? null : Convert.ToBoolean(canCreateDrive),
        };
    }

    /// <summary>The shared drive a space's files go to: named like the space, exported from the team's site.</summary>
    public static UserConfiguration BuildUserConfiguration(string spaceDisplayName, string siteUrl)
    {
        return new UserConfiguration
        {
            ImportName = spaceDisplayName,
            ExportName = siteUrl,
            GivenName = spaceDisplayName,
            ObjectType = UserType.SharedDrive,
            ExportObjectType = UserType.Channel,
            ProcessDocuments = true,
        };
    }
}
