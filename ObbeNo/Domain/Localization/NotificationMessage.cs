using System.Text.Json;
using ObbeNo.Localization;

namespace ObbeNo.Domain.Localization;

/// <summary>
/// A notification's title or message: a localization key, or a text with {0}-style places, and
/// the values for those places. It is stored serialized and localized when shown.
/// </summary>
public class NotificationMessage
{
    public string Key { get; set; }

    public string[] Args { get; set; } = Array.Empty<string>();

    public static NotificationMessage Create(string key, params object[] args)
    {
        return new NotificationMessage
        {
            Key = key ?? string.Empty,
            Args = (args ?? Array.Empty<object>()).Select(a => Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty).ToArray()
        };
    }

    public string Serialize()
    {
        return JsonSerializer.Serialize(this);
    }

    public string Localize(ILocalizationProvider localizationProvider)
    {
        ArgumentNullException.ThrowIfNull(localizationProvider);

        var text = localizationProvider.Get(Key);
        return Args.Length == 0 ? text : string.Format(System.Globalization.CultureInfo.CurrentCulture, text, Args);
    }
}
