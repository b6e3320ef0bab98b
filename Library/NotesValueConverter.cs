using System.Text;

/// <summary>
/// Converts stored recurrence codes to output strings. Every lookup falls back to the same default
/// for empty or unknown input.
/// </summary>
internal sealed class NotesValueConverter
{
    public static string MapStatusToText(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return ObfuscatedStrings.Lookup(522562719);
        }

        if (value == ObfuscatedStrings.Lookup(522562698))
        {
            return ObfuscatedStrings.Lookup(522562759);
        }

        if (value == ObfuscatedStrings.Lookup(522562746)
            || value == ObfuscatedStrings.Lookup(522562722)
            || value == ObfuscatedStrings.Lookup(522562729))
        {
            return ObfuscatedStrings.Lookup(522562803);
        }

        if (value == ObfuscatedStrings.Lookup(522562768) || value == ObfuscatedStrings.Lookup(522562776))
        {
            return ObfuscatedStrings.Lookup(522562813);
        }

        return ObfuscatedStrings.Lookup(522562719);
    }

    /// <summary>
    /// These return values are distinct powers of two, so callers can combine them as bit flags.
    /// Empty or unknown input maps to 2, which is the same default bucket as MapStatusToText.
    /// </summary>
    public static int MapStatusToFlags(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return 2;
        }

        if (value == ObfuscatedStrings.Lookup(522562698))
        {
            return 1;
        }

        if (value == ObfuscatedStrings.Lookup(522562746))
        {
            return 4;
        }

        if (value == ObfuscatedStrings.Lookup(522562722) || value == ObfuscatedStrings.Lookup(522562729))
        {
            return 8;
        }

        if (value == ObfuscatedStrings.Lookup(522562768) || value == ObfuscatedStrings.Lookup(522562776))
        {
            return 16;
        }

        return 2;
    }

    /// <summary>
    /// Unknown or empty day codes fall back to the same value as the empty case, so a bad entry
    /// never throws.
    /// </summary>
    public static string MapDayAbbreviation(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return ObfuscatedStrings.Lookup(522562792);
        }

        if (value == ObfuscatedStrings.Lookup(522563351))
        {
            return ObfuscatedStrings.Lookup(522563375);
        }
        if (value == ObfuscatedStrings.Lookup(522563335))
        {
            return ObfuscatedStrings.Lookup(522563414);
        }
        if (value == ObfuscatedStrings.Lookup(522563343))
        {
            return ObfuscatedStrings.Lookup(522563421);
        }
        if (value == ObfuscatedStrings.Lookup(522563383))
        {
            return ObfuscatedStrings.Lookup(522563396);
        }
        if (value == ObfuscatedStrings.Lookup(522563391))
        {
            return ObfuscatedStrings.Lookup(522563443);
        }
        if (value == ObfuscatedStrings.Lookup(522563367))
        {
            return ObfuscatedStrings.Lookup(522563450);
        }

        return ObfuscatedStrings.Lookup(522562792);
    }

    /// <summary>
    /// Throws on a null value, unlike the other mappers here, which accept null.
    /// </summary>
    public static bool MatchesLegacyKey(string value)
    {
        return value.Equals(ObfuscatedStrings.Lookup(522562738)) || value.StartsWith(ObfuscatedStrings.Lookup(522562746));
    }

    /// <summary>
    /// Entries are split on ';'. An unmatched type returns an empty string rather than null.
    /// </summary>
    public static string FormatByType(string type, string values, string modifier)
    {
        string[] entries = values.Split(new char[] { ';' });

        if (type == ObfuscatedStrings.Lookup(522562722))
        {
            return FormatDates(modifier, values, entries);
        }
        if (type == ObfuscatedStrings.Lookup(522562729))
        {
            return FormatDayPositions(modifier, entries);
        }
        if (type == ObfuscatedStrings.Lookup(522562738))
        {
            return FormatDays(entries);
        }
        return string.Empty;
    }

    private static string FormatDays(string[] days)
    {
        string separator = string.Empty;
        StringBuilder builder = new StringBuilder(ObfuscatedStrings.Lookup(522563425));
        foreach (string day in days)
        {
            builder.Append(separator);
            builder.Append(MapDayAbbreviation(day));
            separator = ObfuscatedStrings.Lookup(522563436);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Each entry must contain a '.'. An entry without one makes parts[1] throw
    /// IndexOutOfRangeException.
    /// </summary>
    private static string FormatDayPositions(string modifier, string[] entries)
    {
        string separator = string.Empty;
        StringBuilder builder = new StringBuilder(ObfuscatedStrings.Lookup(522563425));
        foreach (string entry in entries)
        {
            builder.Append(separator);
            if (!string.IsNullOrEmpty(modifier) && modifier.Equals(ObfuscatedStrings.Lookup(522563359)))
            {
                builder.Append('-');
            }
            string[] parts = entry.Split(new char[] { '.' });
            string position = parts[0];
            if (position.Equals(ObfuscatedStrings.Lookup(522563391)))
            {
                position = ObfuscatedStrings.Lookup(522563383);
            }
            builder.Append(position);
            builder.Append(MapDayAbbreviation(parts[1]));
            separator = ObfuscatedStrings.Lookup(522563436);
        }
        return builder.ToString();
    }

    private static string FormatDates(string modifier, string values, string[] entries)
    {
        string separator = string.Empty;
        StringBuilder builder = new StringBuilder(ObfuscatedStrings.Lookup(522563476));
        // Without the matching modifier, the raw list is copied through with ';' turned into ','.
        // With the modifier, each entry gets a prefix instead.
        if (string.IsNullOrEmpty(modifier) || !modifier.Equals(ObfuscatedStrings.Lookup(522563359)))
        {
            builder.Append(values.Replace(';', ','));
        }
        else
        {
            foreach (string entry in entries)
            {
                builder.Append(separator);
                builder.Append(ObfuscatedStrings.Lookup(522563466) + entry);
                separator = ObfuscatedStrings.Lookup(522563436);
            }
        }
        return builder.ToString();
    }
}
