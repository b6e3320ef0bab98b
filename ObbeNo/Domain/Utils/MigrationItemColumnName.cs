namespace ObbeNo.Domain.Utils;

/// <summary>
/// The content columns of a migration item in the portal's grid.
/// </summary>
public enum MigrationItemColumnName
{
    Mail,
    Calendar,
    Contact,
    Task,
    Note,
    Document,
    Files,
    Site,
    Conversation,
    STCLinkParser
}
