using System.Text.Json;
using ObbeNo.Localization;

namespace ObbeNo.Domain.Localization;

/// <summary>
/// An audit log message: a localization key and the values put into its text. It is stored as
/// JSON and turned into text, in the reader's language, when the audit log is read.
/// </summary>
public class AuditMessage
{
    public string Key { get; set; }

    public string[] Args { get; set; } = Array.Empty<string>();

    public static AuditMessage Create(string key, params object[] args)
    {
        return new AuditMessage
        {
            Key = key,
            Args = (args ?? Array.Empty<object>()).Select(a => Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty).ToArray()
        };
    }

    public string Serialize()
    {
        return JsonSerializer.Serialize(this);
    }

    /// <summary>
    /// Reads a stored message; text that is not a stored message is taken as its key.
    /// </summary>
    public static AuditMessage Deserialize(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return Create(string.Empty);
        }

        try
        {
            return JsonSerializer.Deserialize<AuditMessage>(message) ?? Create(message);
        }
        catch (JsonException)
        {
            return Create(message);
        }
    }

    public string Localize(ILocalizationProvider localizationProvider)
    {
        ArgumentNullException.ThrowIfNull(localizationProvider);

        var text = localizationProvider.Get(Key);
        return Args.Length == 0 ? text : string.Format(System.Globalization.CultureInfo.CurrentCulture, text, Args);
    }
}
