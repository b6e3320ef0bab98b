namespace ObbeNo.Localization;

/// <summary>
/// Texts of the exporters' status lines.
/// The resources that hold their texts are not in the repository: each member gives its own name.
/// </summary>
public static class Status
{
    public static string ExportAP => nameof(ExportAP);
    public static string ExportFL => nameof(ExportFL);
    public static string ExportNRF => nameof(ExportNRF);
    public static string ExportOL => nameof(ExportOL);
}
