namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the SecondaryServiceSettings object.
/// </summary>
public class SecondaryServiceSettingsDto
{
    /// <summary>
    ///     Gets or sets the ValidateSslCerts.
    /// </summary>
    public SettingValueDto<bool> ValidateSslCerts { get; set; } = new SettingValueDto<bool>();

    /// <summary>
    ///     Gets or sets the MaxMigrationProcessesPerService.
    /// </summary>
    public SettingValueDto<uint> MaxMigrationProcessesPerService { get; set; } = new SettingValueDto<uint>();
}
