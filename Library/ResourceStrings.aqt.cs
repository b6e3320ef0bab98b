using System.Globalization;

/// <summary>
/// Hidden-string stand-in for the member that the Zimbra part (038) calls on ResourceStrings, which
/// neither copy of that decoder holds. It decodes nothing: aqt returns the letter s followed by the
/// id's decimal digits (aqt(844191777) is "s844191777").
/// </summary>
internal static partial class ResourceStrings
{
    internal static string aqt(int id)
    {
        return "s" + id.ToString(CultureInfo.InvariantCulture);
    }
}
