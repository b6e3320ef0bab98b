using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the Oracle Communications part's string decoder, whose class and
/// resource are not in the repository. It decodes nothing: ResolveString returns the letter s
/// followed by the id's decimal digits (ResolveString(-633697129) is "s-633697129").
/// </summary>
internal static class StringLookup
{
    public static string ResolveString(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
