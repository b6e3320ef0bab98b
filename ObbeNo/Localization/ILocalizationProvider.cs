namespace ObbeNo.Localization;

/// <summary>
/// Gives the text of a localization key.
/// </summary>
public interface ILocalizationProvider
{
    string Get(string key);
}
