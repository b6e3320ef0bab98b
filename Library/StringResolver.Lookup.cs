using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the decoder member that the Azure part (008) calls and no file
/// holds (033's StringResolver holds Resolve). It decodes nothing: Lookup returns the letter s
/// followed by the id's decimal digits (Lookup(-1234) is "s-1234").
/// </summary>
internal static partial class StringResolver
{
    internal static string Lookup(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
