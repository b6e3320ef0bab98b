/*
 * Holds the two nullable guest channel permissions that TeamModel carries as GuestSettings.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint;

public class GuestSettingsModel
{
    public GuestSettingsModel()
    {
    }

    public bool? AllowCreateUpdateChannels { get; set; }

    public bool? AllowDeleteChannels { get; set; }
}
