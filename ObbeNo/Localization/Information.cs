namespace ObbeNo.Localization;

/// <summary>
/// Texts of the exporters' information messages. The resources that hold their texts are not in the
/// repository: each member gives its own name.
/// </summary>
public static class Information
{
    public static string ExportIgnoreFolder => nameof(ExportIgnoreFolder);
}
