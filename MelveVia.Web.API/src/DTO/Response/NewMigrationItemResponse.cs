/*
 * Gathers the choices for creating a new migration item: available import and export types, the
 * selected ones, the user, and per-key field flags.
 */
using ObbeNo.Domain.Utils;

namespace MelveVia.Web.API.DTO.Response;

public class NewMigrationItemResponse
{
    public List<MigrationItemTypeDto> ImportTypes { get; set; } = [];
    public List<MigrationItemTypeDto> ExportTypes { get; set; } = [];
    public UserDto User { get; set; }

    public MigrationItemTypeDto SelectedImportType { get; set; }
    public MigrationItemTypeDto SelectedExportType { get; set; }

    /// <summary>
    /// Each string key maps column names to a bool flag.
    /// </summary>
    public Dictionary<string, Dictionary<MigrationItemColumnName, bool>> PossibleFieldsConfiguration { get; set; } = [];
}
