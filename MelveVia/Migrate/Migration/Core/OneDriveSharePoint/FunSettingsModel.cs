/*
 * Plain holder for a team's fun settings; each flag is nullable, so an unset value stays null.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint;

public class FunSettingsModel
{
    public FunSettingsModel()
    {
    }

    public bool? AllowGiphy { get; set; }

    public string GiphyContentRating { get; set; }

    public bool? AllowStickersAndMemes { get; set; }

    public bool? AllowCustomMemes { get; set; }
}
