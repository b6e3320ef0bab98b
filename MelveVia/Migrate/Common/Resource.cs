using System;
using System.Linq;
using System.Xml.Linq;
using TimeZoneConverter;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// The resources of MelveVia.Migrate.Common that its code reads.
    /// Windows_Zone_Xml is the CLDR windowsZones table (mapTimezones/mapZone with other, territory and
    /// type, each Windows zone's first row preceded by a comment holding its display name), built from
    /// the mapping that the TimeZoneConverter package carries: the territory 001 row holds the zone's
    /// default IANA id and a second row every other IANA id that maps to it.
    /// </summary>
    internal static class Resource
    {
        private static readonly Lazy<string> WindowsZoneXml = new(BuildWindowsZoneXml);

        internal static string Windows_Zone_Xml => WindowsZoneXml.Value;

        private static string BuildWindowsZoneXml()
        {
            var ianaByWindows = TZConvert.KnownIanaTimeZoneNames
                .Select(iana => (iana, windows: TZConvert.TryIanaToWindows(iana, out var windows) ? windows : null))
                .Where(i => i.windows != null)
                .ToLookup(i => i.windows, i => i.iana);

            var mapTimezones = new XElement("mapTimezones");
            foreach (string windowsId in TZConvert.KnownWindowsTimeZoneIds.OrderBy(i => i, StringComparer.Ordinal))
            {
                string defaultIana = TZConvert.WindowsToIana(windowsId);
                mapTimezones.Add(new XComment(GetDisplayName(windowsId)));
                mapTimezones.Add(new XElement("mapZone", new XAttribute("other", windowsId),
                    new XAttribute("territory", "001"), new XAttribute("type", defaultIana)));

                var others = ianaByWindows[windowsId].Where(i => i != defaultIana).OrderBy(i => i, StringComparer.Ordinal).ToList();
                if (others.Count > 0)
                {
                    mapTimezones.Add(new XElement("mapZone", new XAttribute("other", windowsId),
                        new XAttribute("territory", "ZZ"), new XAttribute("type", string.Join(" ", others))));
                }
            }

            return new XDocument(new XElement("supplementalData", new XElement("windowsZones", mapTimezones))).ToString();
        }

        private static string GetDisplayName(string windowsId)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(windowsId).DisplayName;
            }
            catch (Exception)
            {
                return windowsId;
            }
        }
    }
}
