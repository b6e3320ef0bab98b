/// <summary>
/// ResolveFolder returns the folder string unchanged for every CalendarKind.
/// </summary>
internal sealed class FolderResolver
{
    public FolderResolver()
    {
    }

    public static string ResolveFolder(CalendarKind kind, string folder)
    {
        // Each listed case falls through to default, so the kind never changes the result.
        switch (kind)
        {
            case CalendarKind.PersonalMail:
            case CalendarKind.InboxMail:
            case CalendarKind.CalendarMain:
            case CalendarKind.Calendar:
            case CalendarKind.Contacts:
            case CalendarKind.SentItems:
            case CalendarKind.DeletedItems:
            default:
                return folder;
        }
    }
}
