namespace MelveVia.Migrate.SDK.Platform.Interfaces;

/// <summary>
/// The report categories the settings are placed in, under the names the ReportingLayout
/// attributes of the other Configuration pieces give them.
/// </summary>
public static class ReportingCategory
{
    public const string GeneralSettings = "General Settings";
    public const string SourcePlatform = "Source Platform Migration Settings";
    public const string DestinationPlatform = "Destination Platform Migration Settings";
    public const string EmailOptions = "Email Options";
    public const string DocumentEmailAttachment = "Document Options - Email Attachments";
    public const string OtherOptions = "Other Options";
}
