using System.Globalization;
using System.Resources;

namespace ObbeNo.Localization;

/// <summary>
/// Reads texts from the localization resources ("ObbeNo.Localization.Resources" in this
/// assembly) for the current UI culture. The repository holds no such resources, so every key is
/// answered with the key itself, as a missing text is.
/// </summary>
public class ResourceLocalizationProvider : ILocalizationProvider
{
    private const string BaseName = "ObbeNo.Localization.Resources";

    private static readonly ResourceManager s_ResourceManager = new(BaseName, typeof(ResourceLocalizationProvider).Assembly);

    public string Get(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        try
        {
            return s_ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
        catch (MissingManifestResourceException)
        {
            return key;
        }
    }
}
