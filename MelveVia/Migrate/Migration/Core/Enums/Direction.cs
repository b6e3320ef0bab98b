namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// Whether data is read from a platform or written to it.
    /// </summary>
    public enum Direction
    {
        Import,
        Export,

        // Values that callers name and that had no member of their own.
        Backup = 2,
        SourceToTarget = 3,
        Reset = 4,
        Res2Per = 5,

        // Other spellings that callers use for the values above.
        Destination = Import,
        destination = Import,
        Importing = Import,
        In = Import,
        Input = Import,
        Source = Export,
        Exporting = Export,
        Out = Export,
    }
}
