/*
 * Builds lookup tables once per process, linking Windows time zone ids, their display texts, Olson
 * ids and fixed UTC offsets. It then uses them to choose a series time zone and to shift times
 * between zones. The static constructor fills the offset table from code and the other tables from
 * an embedded windowsZones XML resource. The display-text lookup is built lazily from those
 * tables. Calendar times with an unknown zone id fall back to parsing iCalendar text, and a
 * failure returns the input time unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DDay.iCal;
using Newtonsoft.Json;
using NLog;
using TimeZoneConverter;

namespace MelveVia.Migrate.Common;

public static class TimeZoneUtil
{
	private static readonly Logger Logger = LogManager.GetLogger("TimeZoneUtil");

	/// <summary>
	/// Keyed by each id in a mapZone type attribute. Each value carries that entry's other
	/// attribute as WindowsName, along with its display text.
	/// </summary>
	private static readonly Dictionary<string, TimeZoneDetail> _olsonMap = [];

	/// <summary>
	/// Holds one representative Olson id per UTC offset in hours, fractions included (for example
	/// 5.75 and -3.5). Only these exact offsets can be turned back into a zone.
	/// </summary>
	private static readonly Dictionary<double, string> _offsetMap = [];

	/// <summary>
	/// Keyed by the mapZone other attribute and valued with the type of its territory "001" row.
	/// The first such row for each key wins.
	/// </summary>
	private static readonly Dictionary<string, string> _windowMap = [];

	/// <summary>
	/// Keyed by the same other attribute and valued with the text of the XML comment directly
	/// before the first matching mapZone element.
	/// </summary>
	private static readonly Dictionary<string, string> _windowsDisplayToToken = [];

	/// <summary>
	/// The factory runs on the first read of Value, after the static constructor has filled
	/// _olsonMap. Keys ignore case, and when several entries share a display text, the first one
	/// seen wins.
	/// </summary>
	private static readonly Lazy<Dictionary<string, string>> WindowsDisplayToWindowsIdLazy = new(() =>
	{
		var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (var detail in _olsonMap.Values)
		{
			var display = detail.WindowsDisplayName?.Trim();
			if (!string.IsNullOrEmpty(display) && !d.ContainsKey(display))
			{
				d[display] = detail.WindowsName!;
			}
		}

		return d;
	});

	public static Dictionary<string, TimeZoneDetail> OlsonMap
	{
		get
		{
			return _olsonMap;
		}
	}

	public static Dictionary<double, string> OffsetMap
	{
		get
		{
			return _offsetMap;
		}
	}

	public static Dictionary<string, string> WindowsMap
	{
		get
		{
			return _windowMap;
		}
	}

	private static Dictionary<string, string> GetWindowsTokenName()
	{
		return _windowsDisplayToToken;
	}

	/// <summary>
	/// The order matters. LoadWindowMap reads WindowsMap and the display-text table, which
	/// LoadOlsonWindowMap fills, and it skips every zone whose other attribute is missing from
	/// WindowsMap.
	/// </summary>
	static TimeZoneUtil() {
        LoadOffsetMapping();
        LoadOlsonWindowMap();
        LoadWindowMap();
    }

	private static void LoadOffsetMapping()
	{
		OffsetMap.Add(-11.0, "Pacific/Apia");
		OffsetMap.Add(-10.0, "Pacific/Honolulu");
		OffsetMap.Add(-9.5, "Pacific/Marquesas");
		OffsetMap.Add(-9.0, "America/Yakutat");
		OffsetMap.Add(-8.0, "America/Los_Angeles");
		OffsetMap.Add(-7.0, "America/Denver");
		OffsetMap.Add(-6.0, "America/Chicago");
		OffsetMap.Add(-5.0, "America/New_York");
		OffsetMap.Add(-4.5, "America/Caracas");
		OffsetMap.Add(-4.0, "America/Antigua");
		OffsetMap.Add(-3.5, "America/St_Johns");
		OffsetMap.Add(-3.0, "America/Araguaina");
		OffsetMap.Add(-2.0, "Atlantic/South_Georgia");
		OffsetMap.Add(-1.0, "Atlantic/Cape_Verde");
		OffsetMap.Add(0.0, "Europe/London");
		OffsetMap.Add(1.0, "Europe/Berlin");
		OffsetMap.Add(2.0, "Europe/Kiev");
		OffsetMap.Add(3.0, "Africa/Nairobi");
		OffsetMap.Add(3.5, "Asia/Tehran");
		OffsetMap.Add(4.0, "Asia/Dubai");
		OffsetMap.Add(4.5, "Asia/Kabul");
		OffsetMap.Add(5.0, "Asia/Karachi");
		OffsetMap.Add(5.5, "Asia/Calcutta");
		OffsetMap.Add(5.75, "Asia/Katmandu");
		OffsetMap.Add(6.0, "Asia/Thimphu");
		OffsetMap.Add(6.5, "Asia/Rangoon");
		OffsetMap.Add(7.0, "Asia/Bangkok");
		OffsetMap.Add(8.0, "Australia/Perth");
		OffsetMap.Add(8.75, "Australia/Eucla");
		OffsetMap.Add(9.0, "Asia/Seoul");
		OffsetMap.Add(9.5, "Australia/Adelaide");
		OffsetMap.Add(10.0, "Australia/Melbourne");
		OffsetMap.Add(10.5, "Australia/Lord_Howe");
		OffsetMap.Add(11.0, "Asia/Vladivostok");
		OffsetMap.Add(11.5, "Pacific/Norfolk");
		OffsetMap.Add(12.0, "Pacific/Auckland");
		OffsetMap.Add(12.75, "Pacific/Chatham");
		OffsetMap.Add(13.0, "Pacific/Tongatapu");
		OffsetMap.Add(14.0, "Pacific/Kiritimati");
	}

	private static void LoadWindowMap()
	{
		var doc = XDocument.Parse(Resource.Windows_Zone_Xml);
		foreach (XElement node1 in doc.Descendants("mapZone"))
		{
			var other = node1.GetStringAttribute("other");
			if (!string.IsNullOrEmpty(other))
			{
				var types = node1.GetStringAttribute("type").Split(new[] { ' ' },
					StringSplitOptions.RemoveEmptyEntries);
				if (types.Length != 0)
				{
					foreach (var type in types)
					{
						// Both tables are filled in the same branch, so any key present in
						// WindowsMap also has a display text, and the indexer below cannot miss.
						if (WindowsMap.ContainsKey(other))
						{
							// Assignment is used rather than Add, so an id listed under several
							// mapZone elements keeps the detail from the last one read.
							OlsonMap[type] = new TimeZoneDetail
							{
								OlsonId = type,
								WindowsDisplayName = GetWindowsTokenName()[other],
								WindowsName = other
							};
						}
					}
				}
			}
		}
	}

	private static void LoadOlsonWindowMap()
	{
		var doc = XDocument.Parse(Resource.Windows_Zone_Xml);
		// Only a non-empty comment directly followed by a mapZone element is used. Its text
		// becomes the display name for that element's other attribute.
		foreach (XNode xnode in doc.Descendants("mapTimezones").Nodes())
		{
			if (xnode is XComment)
			{
				var value = ((XComment)xnode).Value;
				if (!string.IsNullOrEmpty(value))
				{
					var nextNode = xnode.NextNode as XElement;
					if (nextNode != null)
					{
						if ("mapZone".Equals(nextNode.Name!.LocalName))
						{
							var olsonName = nextNode.GetStringAttribute("other");
							if (!string.IsNullOrEmpty(olsonName))
							{
								if (!GetWindowsTokenName().ContainsKey(olsonName))
								{
									GetWindowsTokenName()[olsonName] = value;
								}

								if (!WindowsMap.ContainsKey(olsonName))
								{
									var territory = nextNode.GetStringAttribute("territory");
									var type = nextNode.GetStringAttribute("type");
									// Only a territory "001" row sets the WindowsMap value. A zone
									// whose rows all name other territories is left out of
									// WindowsMap, and therefore out of OlsonMap too.
									if (!string.IsNullOrEmpty(territory) && "001".Equals(territory) &&
										!string.IsNullOrEmpty(type))
									{
										WindowsMap[olsonName] = type;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a Windows time zone display name to its CLDR windowsZones type id.
	/// </summary>
	public static string WindowsIdFromDisplay(string displayName)
	{
		var key = displayName?.Trim();
		// Null or blank input returns null instead of throwing; otherwise the trimmed text is
		// looked up without regard to case.
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}

		return WindowsDisplayToWindowsIdLazy.Value.TryGetValue(key, out var id) ? id : null;
	}

	/// <summary>
	/// Takes the first usable source in this order: the explicit Windows id, then the WindowsName
	/// mapped from tzId, then from calendarTzId, then defaultTimeZone read as a display text, and
	/// finally defaultTimeZone as passed. For example, an empty windowsTzId and a tzId of
	/// "Europe/Berlin" found in OlsonMap return that entry's WindowsName.
	/// </summary>
	public static string ResolveSeriesTimeZoneId(string windowsTzId, string tzId, string calendarTzId, string defaultTimeZone) {
		if (!string.IsNullOrEmpty(windowsTzId))
		{
            return windowsTzId;
        }
        if (!string.IsNullOrEmpty(tzId) && OlsonMap.ContainsKey(tzId))
        {
            return OlsonMap[tzId].WindowsName;
        }
        if (!string.IsNullOrEmpty(calendarTzId) && OlsonMap.ContainsKey(calendarTzId))
        {
            return OlsonMap[calendarTzId].WindowsName;
        }
        // A defaultTimeZone that is already a WindowsMap key is returned as is. Otherwise it is
        // tried as a display text, and it is kept unchanged when that lookup finds nothing.
        if (!string.IsNullOrEmpty(defaultTimeZone) && !WindowsMap.ContainsKey(defaultTimeZone))
        {
            var windowsFromDisplay = WindowsIdFromDisplay(defaultTimeZone);
            if (windowsFromDisplay != null)
            {
                return windowsFromDisplay;
            }
        }
        return defaultTimeZone;
    }

	public static DateTime EnsureValidLocalTime(DateTime localUnspecified, TimeZoneInfo timeZone)
	{
		// An invalid local time falls in the gap skipped by a forward clock change. The offset one
		// day later minus the offset one day earlier gives the size of the gap. For example, +2h
		// minus +1h is 1h, so 02:30 becomes 03:30.
		if (timeZone.IsInvalidTime(localUnspecified))
		{
			var diff = timeZone.GetUtcOffset(localUnspecified.AddDays(1.0)) -
						timeZone.GetUtcOffset(localUnspecified.AddDays(-1.0));
			localUnspecified = localUnspecified.Add(diff);
		}

		return localUnspecified;
	}

	public static DateTime GetDateFromTzid(string ics, DateTime localTime, string tzid, ref TimeZoneDetail detail)
	{
		// Surrounding spaces and double quotes are stripped, so a quoted TZID value can still
		// match an OlsonMap key.
		tzid = tzid.Trim(new[] { ' ', '\"' });
		if (OlsonMap.ContainsKey(tzid))
		{
			detail = OlsonMap[tzid];
			// Known ids convert directly through the mapped Windows id into the machine's local
			// zone, without reading the ics text.
			return DateTimeUtility.ConvertTime(localTime, detail.WindowsName, TimeZoneInfo.Local.Id);
		}

		if (ics != null)
		{
			try
			{
				using var stream = new MemoryStream(Encoding.UTF8.GetBytes(ics));
				// The first calendar in the ics text is attached to the date, so the tzid can be
				// resolved against the time zones that calendar defines.
				var calendar = (iCalendar)iCalendar.LoadFromStream(stream)[0];
				var iCalDateTime = new iCalDateTime(localTime, tzid);
				iCalDateTime.AssociatedObject = calendar;

				// Without an observance, detail keeps whatever the caller passed in, but the time
				// is still converted from its UTC value to local time.
				if (iCalDateTime.TimeZoneObservance != null)
				{
					var utcOffset = iCalDateTime.TimeZoneObservance.Value.TimeZoneInfo.OffsetTo;
					// Hours and minutes are kept, so a +5:30 offset looks up 5.5; a missing key
					// throws and ends in the unconverted-time path.
					var offset = (utcOffset.Hours + utcOffset.Minutes / 60.0) * (utcOffset.Positive ? 1 : -1);

					detail = OlsonMap[OffsetMap[offset]];
				}


	            return DateTimeUtility.ConvertTime(iCalDateTime.UTC, TimeZoneInfo.Utc.Id, TimeZoneInfo.Local.Id);
			}
			catch (Exception ex)
			{
				Logger.Warn(
					" Unconverted local time will be used. Unable to convert time to local from TZID: {Tzid}. The message was: {ExMessage}",
					tzid, ex.Message);
			}
		}

		// Reached when ics is null or when parsing, lookup or conversion threw. The detail is
		// cleared and the input time is returned unconverted.
		detail = null;
		return localTime;
	}

	public static DateTime OffsetDateTime(DateTime localTime, string windowsTzId)
	{
		try
		{
			// An unknown id throws TimeZoneNotFoundException, which returns localTime unchanged.
			// The offset is taken at localTime itself, so daylight saving applies; a -5:00 zone
			// turns 10:00 into 05:00.
			var timeZone = TZConvert.GetTimeZoneInfo(windowsTzId);
			var utcOffset = timeZone.GetUtcOffset(localTime);

            // Adds the whole offset, including the minutes of zones such as +5:30.
            return localTime.Add(utcOffset);
		}
		catch (TimeZoneNotFoundException)
		{
			return localTime;
		}
	}

    public static IEnumerable<string> GetSortedOlsonTimeZones()
    {
        // Keeps only names that contain a slash, and drops UTC, GMT and every Etc-prefixed id. The
        // query is deferred, so each enumeration reads OlsonMap again.
        return OlsonMap.Keys.Where(i => !"UTC".Equals(i) && !"GMT".Equals(i) && !i.StartsWith("Etc") && i.Contains("/"))
            .OrderBy(i => i);
    }
}
