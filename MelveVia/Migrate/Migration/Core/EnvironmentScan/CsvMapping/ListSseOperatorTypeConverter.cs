using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

/// <summary>
/// Writes a list into one CSV cell, its items joined by ";" (Separator), and reads such a cell
/// back into a list, each part converted to T. An empty or missing list gives an empty cell, and an
/// empty cell an empty list.
/// </summary>
public class ListSseOperatorTypeConverter<T> : DefaultTypeConverter
{
    public const string Separator = ";";

    public override string? ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData)
    {
        if (value is not IEnumerable<T> items)
        {
            return string.Empty;
        }

        return string.Join(Separator, items.Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)));
    }

    public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
    {
        if (string.IsNullOrEmpty(text))
        {
            return new List<T>();
        }

        TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
        return text
            .Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries)
            .Select(part => (T)converter.ConvertFromInvariantString(part.Trim())!)
            .ToList();
    }
}
