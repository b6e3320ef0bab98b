namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

/// <summary>
/// Teams app ids of the channel tabs the migration exports: the id a source tab's TeamsApp
/// carries, and the app catalog id a new tab binds to. Graph's app catalog lists these apps under
/// the same ids they carry on a tab.
/// </summary>
public static class TeamsTabAppIdConstants
{
    public const string FilesTab = "com.microsoft.teamspace.tab.files.sharepoint";
    public const string OneNoteTab = "0d820ecd-def2-4297-adad-78056cde7c78";
    public const string WhiteboardTab = "95de633a-083e-42f5-b444-a4295d8e9314";
    public const string WordTab = "com.microsoft.teamspace.tab.file.staticviewer.word";
    public const string WebsiteTab = "com.microsoft.teamspace.tab.web";

    public const string FilesTabApplicationId = FilesTab;
    public const string OneNoteTabApplicationId = OneNoteTab;
    public const string WhiteboardTabApplicationId = WhiteboardTab;
}
