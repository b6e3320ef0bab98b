namespace ObbeNo.Domain.UsersExport;

/// <summary>
/// The content types of the exported files.
/// </summary>
public static class ExportFormat
{
    /// <summary>
    /// A workbook, as <see cref="IUserManager.ExportToFile(MelveVia.Migrate.Migration.Core.Configuration, Guid)"/> writes it.
    /// </summary>
    public const string ExcelMimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
}
