using System.Text;

namespace MelveVia.Migrate.Common;

public static class StringBuilderExtensions
{
    private static readonly string WindowsEndOfLine = "\r\n";

    /// <summary>
    /// A null or empty value still appends a bare CRLF, so the line count is kept.
    /// </summary>
    public static void AppendWindowsEndOfLine(this StringBuilder builder, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            builder.AppendFormat("{0}{1}", value, WindowsEndOfLine);
        }
        else
        {
            AppendWindowsEndOfLine(builder);
        }
    }

    public static void AppendWindowsEndOfLine(this StringBuilder builder)
    {
        builder.AppendFormat("{0}", WindowsEndOfLine);
    }

    /// <summary>
    /// Appends one quoted CSV field, with a comma before it unless it is the line's first; quotes
    /// inside the value are doubled.
    /// </summary>
    public static void AppendQuotedComma(this StringBuilder builder, string value)
    {
        if (builder.Length > 0)
        {
            builder.Append(',');
        }
        builder.Append('"').Append(value?.Replace("\"", "\"\"")).Append('"');
    }
}
