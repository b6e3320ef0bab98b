using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Enums;

/// <summary>
/// The views of a Notes mail database that stand for the special mail folders, and where their
/// items belong.
/// </summary>
internal static class FolderLocations
{
    public static readonly Dictionary<string, FolderLocation> Map = new Dictionary<string, FolderLocation>
    {
        { NotesMailExporter2.FOLDER_INBOX, FolderLocation.Inbox },
        { NotesMailExporter2.FOLDER_SENT, FolderLocation.Sent },
        { NotesMailExporter2.FOLDER_DRAFTS, FolderLocation.Drafts },
        { NotesMailExporter2.FOLDER_TRASH, FolderLocation.Deleted },
    };
}
