namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The results of an archived run, as one zip archive.
/// </summary>
public class MigrationResultEntry
{
    public int ArchiveId { get; set; }

    public DateTime Date { get; set; }

    /// <summary>
    /// The zip archive; the reader disposes it.
    /// </summary>
    public Stream Results { get; set; }
}
