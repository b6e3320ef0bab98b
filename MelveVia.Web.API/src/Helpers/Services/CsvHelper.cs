/*
 * Writes a list of records as CSV with invariant culture formatting and returns the UTF-8 bytes.
 */
using System.Globalization;
using System.Text;
using CsvHelper;

namespace MelveVia.Web.API.Helpers.Services;

public static class CsvHelper
{
    public static byte[] ConvertToCsvBytes<T>(List<T> items)
    {
        using var memoryStream = new MemoryStream();
        // Encoding.UTF8 makes the output start with a byte order mark. Disposing the writers
        // flushes them, and leaveOpen keeps the memory stream readable for ToArray afterwards.
        using (var writer = new StreamWriter(memoryStream, Encoding.UTF8, leaveOpen: true))
        using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, leaveOpen: false))
        {
            csv.WriteRecords(items);
        }

        return memoryStream.ToArray();
    }
}
