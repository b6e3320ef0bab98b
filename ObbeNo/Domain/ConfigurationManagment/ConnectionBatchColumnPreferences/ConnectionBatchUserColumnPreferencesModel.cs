/*
 * Holds one show/hide flag per column of a batch's items grid. The preferences service stores it
 * as JSON per user and batch. A user with no row gets every column shown. Stored JSON that lacks a
 * flag keeps that flag's initial true, because deserialization starts from these initial values. A
 * property added later therefore shows its column to existing users.
 */
namespace ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences;

/// <summary>
/// Which columns of a batch's items grid a user shows; every column is shown until the user
/// chooses.
/// </summary>
public class ConnectionBatchUserColumnPreferencesModel
{
    public bool ShowArchivePathCol { get; set; } = true;
    public bool ShowCalendarCol { get; set; } = true;
    public bool ShowChannelsCol { get; set; } = true;
    public bool ShowContactsCol { get; set; } = true;
    public bool ShowFamilyNameCol { get; set; } = true;
    public bool ShowDocPathCol { get; set; } = true;
    public bool ShowDocPathDestCol { get; set; } = true;
    public bool ShowDriveCol { get; set; } = true;
    public bool ShowExportNameCol { get; set; } = true;
    public bool ShowImportNameCol { get; set; } = true;
    public bool ShowMailCol { get; set; } = true;
    public bool ShowGivenNameCol { get; set; } = true;
    public bool ShowNotesCol { get; set; } = true;
    public bool ShowPasswordCol { get; set; } = true;
    public bool ShowSitesCol { get; set; } = true;
    public bool ShowTasksCol { get; set; } = true;
    public bool ShowLinksParserCol { get; set; } = true;
}
