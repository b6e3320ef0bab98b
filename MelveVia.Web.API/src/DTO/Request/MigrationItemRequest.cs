/*
 * Abstract base for what a migration item carries: a configuration id, export and import names
 * with UserType kinds, paths, a password, and flags for content kinds such as mail, calendar and
 * drive.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public abstract class MigrationItemRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public string ArchivePath { get; set; } = string.Empty;

    /// <summary>
    /// Every bool here defaults to false, and every string starts as string.Empty rather than null.
    /// </summary>
    public bool Calendar { get; set; }

    public bool Contacts { get; set; }

    public bool Conversations { get; set; }

    public string DocumentsDestinationPath { get; set; } = string.Empty;

    public string DocumentsPath { get; set; } = string.Empty;

    public bool Drive { get; set; }

    public string ExportName { get; set; } = string.Empty;

    /// <summary>
    /// ExportType and ImportType use the same UserType enum as ImportTypeChangeRequest.
    /// </summary>
    public UserType ExportType { get; set; }

    public string ImportName { get; set; } = string.Empty;

    public UserType ImportType { get; set; }

    public string ItemDescription { get; set; } = string.Empty;

    public string ItemName { get; set; } = string.Empty;

    public bool LinksParser { get; set; }

    public bool Mail { get; set; }

    public bool Migrate { get; set; }

    public bool Notes { get; set; }

    public string Password { get; set; } = string.Empty;

    public bool Sites { get; set; }

    public bool Tasks { get; set; }
}
