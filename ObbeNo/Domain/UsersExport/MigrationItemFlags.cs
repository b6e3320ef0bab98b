namespace ObbeNo.Domain.UsersExport;

/// <summary>
/// The content kinds a migration item migrates.
/// </summary>
[Flags]
public enum MigrationItemFlags
{
    Mail = 1,
    Calendar = 2,
    Contact = 4,
    Task = 8,
    Note = 16,
    Document = 32,
    Site = 64
}
