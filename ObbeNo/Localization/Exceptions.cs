namespace ObbeNo.Localization;

/// <summary>
/// Texts of the exporters' progress and stop messages. The resources that hold their texts are not
/// in the repository: each member gives its own name.
/// </summary>
public static class Exceptions
{
    public static string ExportProcessStoped => nameof(ExportProcessStoped);
    public static string ExportUserCalendars => nameof(ExportUserCalendars);
    public static string ExportUserFolders => nameof(ExportUserFolders);
}
