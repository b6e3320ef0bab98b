namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the SettingValue object.
/// </summary>
public class SettingValueDto<T>
{
    /// <summary>
    ///     Gets or sets the Value.
    /// </summary>
    public T Value { get; set; }

    /// <summary>
    ///     Gets or sets the DefaultValue.
    /// </summary>
    public T DefaultValue { get; set; }
}
