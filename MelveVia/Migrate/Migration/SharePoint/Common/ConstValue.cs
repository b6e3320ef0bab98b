namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// Values the CSOM import writes into list item fields.
/// </summary>
public static class ConstValue
{
    /// <summary>
    /// The file type (PseudoPropertyNames.ContentTypeProperty) that makes a folder a OneNote
    /// notebook.
    /// </summary>
    public const string OneNoteNotebookContentType = "OneNote.Notebook";
}
