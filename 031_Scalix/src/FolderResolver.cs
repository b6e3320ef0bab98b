internal sealed class FolderResolver
{
    public FolderResolver()
    {
    }

    /// <summary>
    /// Every kind, known or not, returns folder unchanged.
    /// </summary>
    public static string ResolveFolder(ScalixFolderType kind, string folder)
    {
        switch (kind)
        {
            case ScalixFolderType.PersonalMail:
            case ScalixFolderType.InboxMail:
            case ScalixFolderType.CalendarMain:
            case ScalixFolderType.Calendar:
            case ScalixFolderType.Contacts:
            case ScalixFolderType.SentItems:
            case ScalixFolderType.DeletedItems:
            default:
                return folder;
        }
    }
}
