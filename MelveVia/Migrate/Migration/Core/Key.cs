/*
 * Plain bag of string properties describing one migration: the user and stable user ids, source
 * and destination, domain, version, and the export, import and migration types.
 */
using System;

namespace MelveVia.Migrate.Migration.Core;

internal sealed class Key
{
    public string UserId { get; set; }

    public string UserStableId { get; set; }

    public string Source { get; set; }

    public string Destination { get; set; }

    public string DomainId { get; set; }

    public string Version { get; set; }

    public string ExportType { get; set; }

    public string ImportType { get; set; }

    public string MigrationType { get; set; }
}
