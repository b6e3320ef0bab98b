/*
 * Holds nullable messaging permissions for editing, deleting and mentions; TeamModel carries it as
 * MessagingSettings, and null means not set.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint;

public class MessagingSettingsModel
{
    public MessagingSettingsModel()
    {
    }

    public bool? AllowUserEditMessages { get; set; }

    public bool? AllowUserDeleteMessages { get; set; }

    public bool? AllowOwnerDeleteMessages { get; set; }

    public bool? AllowTeamMentions { get; set; }

    public bool? AllowChannelMentions { get; set; }
}
