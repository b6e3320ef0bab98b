// Stands in for Gmail's search (see GmailApi.cs): evaluates a messages.list q on a stored message. It knows the
// terms the callers write: in:/label: (with OR inside parentheses), -in:, is:, after:, before: and rfc822msgid:.
// An in:/label: term names a label by its id or its name, in any case and with '-' for spaces and punctuation.
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Google.Apis.Gmail.v1;

internal static class GmailQuery
{
    public static bool Matches(string query, JObject message, List<(string name, string value)> headers, List<JObject> labels)
    {
        // Each group holds alternatives (joined by OR or inside parentheses); every group must match.
        var groups = new List<List<string>>();
        var inParentheses = false;
        var orNext = false;
        foreach (var token in query.Replace("(", " ( ").Replace(")", " ) ").Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            switch (token)
            {
                case "(":
                    groups.Add(new List<string>());
                    inParentheses = true;
                    break;
                case ")":
                    inParentheses = false;
                    break;
                case "OR":
                    orNext = true;
                    break;
                default:
                    if ((inParentheses || orNext) && groups.Count > 0)
                    {
                        groups[^1].Add(token);
                    }
                    else
                    {
                        groups.Add(new List<string> { token });
                    }
                    orNext = false;
                    break;
            }
        }
        return groups.All(alternatives => alternatives.Count == 0 || alternatives.Any(term => Term(term, message, headers, labels)));
    }

    private static bool Term(string term, JObject message, List<(string name, string value)> headers, List<JObject> labels)
    {
        var negate = term.StartsWith('-');
        var parts = term.TrimStart('-').Split(':', 2);
        if (parts.Length < 2)
        {
            return true;
        }
        var value = parts[1];
        var date = DateTimeOffset.FromUnixTimeMilliseconds((long?)message["internalDate"] ?? 0);
        var result = parts[0].ToLowerInvariant() switch
        {
            "in" or "label" => GmailApi.HasLabel(message, value) || value.Equals("anywhere", StringComparison.OrdinalIgnoreCase)
                || labels.Any(l => Token((string)l["name"]) == Token(value) && GmailApi.HasLabel(message, (string)l["id"])),
            "after" => DateTimeOffset.TryParse(value.Replace('/', '-'), out var after) && date >= after,
            "before" => DateTimeOffset.TryParse(value.Replace('/', '-'), out var before) && date < before,
            "is" => GmailApi.HasLabel(message, value),
            "rfc822msgid" => headers.Any(h => h.name.Equals("Message-ID", StringComparison.OrdinalIgnoreCase) && h.value.Trim('<', '>') == value.Trim('<', '>')),
            _ => true,
        };
        return negate ? !result : result;
    }

    /// <summary>A label name as a query names it: lower case, with '-' for spaces and the query's punctuation.</summary>
    private static string Token(string name) => Regex.Replace(name ?? "", @"[\s/&()""|{}]", "-").ToLowerInvariant();
}
