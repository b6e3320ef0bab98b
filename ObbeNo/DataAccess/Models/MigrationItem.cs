using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// An item of a batch (a mailbox, drive, site, group…): what is exported, where it is imported
/// and which of its contents are migrated.
/// </summary>
public class MigrationItem
{
    public int Id { get; set; }

    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// The item's node id in the engine's configuration.
    /// </summary>
    public string? IdField { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? ExportName { get; set; }

    public UserType ExportType { get; set; }

    public string? ImportName { get; set; }

    public UserType ImportType { get; set; }

    /// <summary>
    /// The item's password, in plain text; it is stored encrypted.
    /// </summary>
    public string? Password { get; set; }

    public string? ObjectRef { get; set; }

    public string? ImportObjectRef { get; set; }

    public string? ArchivePath { get; set; }

    public string? DocumentsPath { get; set; }

    public string? DocumentsDestinationPath { get; set; }

    public bool Migrate { get; set; }

    public bool Priority { get; set; }

    public bool Mail { get; set; }

    public bool Calendar { get; set; }

    public bool Contacts { get; set; }

    public bool Tasks { get; set; }

    public bool Notes { get; set; }

    public bool Drive { get; set; }

    public bool Sites { get; set; }

    public bool Channels { get; set; }

    public bool LinksParser { get; set; }
}
