/*
 * Holds nullable member permissions for channels, apps, tabs and connectors; TeamModel carries it
 * as MemberSettings, and null means not set.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint;

public class MemberSettingsModel
{
    public MemberSettingsModel()
    {
    }

    public bool? AllowCreateUpdateChannels { get; set; }

    public bool? AllowDeleteChannels { get; set; }

    public bool? AllowAddRemoveApps { get; set; }

    public bool? AllowCreateUpdateRemoveTabs { get; set; }

    public bool? AllowCreateUpdateRemoveConnectors { get; set; }
}
