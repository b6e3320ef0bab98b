namespace ObbeNo.Localization;

/// <summary>
/// The localization provider for code that has no container to ask, set once at start.
/// </summary>
public static class Localizer
{
    private static ILocalizationProvider s_Provider;

    public static void Init(ILocalizationProvider localizationProvider)
    {
        s_Provider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
    }
}
