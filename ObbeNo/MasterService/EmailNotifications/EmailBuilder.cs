using System.Net;
using System.Text.RegularExpressions;
using MimeKit;
using ObbeNo.Common.Models;

namespace ObbeNo.MasterService.EmailNotifications;

public class EmailBuilder : IEmailBuilder
{
    private static readonly Regex PlaceHolder = new(@"\{\{\s*(\w+)\s*\}\}", RegexOptions.Compiled);

    /// <summary>
    /// The body is HTML: the values go into it HTML-encoded, line breaks as &lt;br&gt;. A place
    /// holder with no value is left as it is.
    /// </summary>
    public MimeMessage Build(EmailNotificationModel template, IReadOnlyDictionary<string, string> values)
    {
        ArgumentNullException.ThrowIfNull(template);
        ArgumentNullException.ThrowIfNull(values);

        var message = new MimeMessage { Subject = Fill(template.Subject, values, html: false) };
        foreach (var address in template.Address.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            message.To.Add(MailboxAddress.Parse(address));
        }

        message.Body = new BodyBuilder { HtmlBody = Fill(template.Body, values, html: true) }.ToMessageBody();
        return message;
    }

    private static string Fill(string text, IReadOnlyDictionary<string, string> values, bool html) =>
        PlaceHolder.Replace(text ?? string.Empty, match => values.TryGetValue(match.Groups[1].Value, out var value)
            ? html ? WebUtility.HtmlEncode(value).Replace("\n", "<br>") : value
            : match.Value);
}
