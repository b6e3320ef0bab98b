// Stands in for the Drive API v2's search (see DriveApi.cs): evaluates a files.list q filter on a stored file.
// It knows the forms the callers write: and, or, not, parentheses, "field = 'value'", "field != 'value'",
// "trashed = false", "'value' in parents|owners" (where 'me' in owners means a file the caller owns) and
// "properties has { key='k' and value='v' and visibility='PUBLIC' }".
using Newtonsoft.Json.Linq;

namespace Google.Apis.Drive.v2;

internal static class DriveQuery
{
    public static bool Matches(string query, JObject file)
    {
        var tokens = Tokenize(query);
        var position = 0;
        return Or(tokens, ref position, file);
    }

    private static bool Or(List<string> t, ref int p, JObject f)
    {
        var value = And(t, ref p, f);
        while (p < t.Count && t[p].Equals("or", StringComparison.OrdinalIgnoreCase))
        {
            p++;
            value |= And(t, ref p, f);
        }
        return value;
    }

    private static bool And(List<string> t, ref int p, JObject f)
    {
        var value = Not(t, ref p, f);
        while (p < t.Count && t[p].Equals("and", StringComparison.OrdinalIgnoreCase))
        {
            p++;
            value &= Not(t, ref p, f);
        }
        return value;
    }

    private static bool Not(List<string> t, ref int p, JObject f)
    {
        if (t[p].Equals("not", StringComparison.OrdinalIgnoreCase))
        {
            p++;
            return !Not(t, ref p, f);
        }
        if (t[p].Equals("properties", StringComparison.OrdinalIgnoreCase) && p + 2 < t.Count && t[p + 1] == "has" && t[p + 2] == "{")
        {
            // properties has { key='k' and value='v' and visibility='PUBLIC' }: a property with all the given fields.
            p += 3;
            var wanted = new Dictionary<string, string>();
            while (t[p] != "}")
            {
                if (t[p].Equals("and", StringComparison.OrdinalIgnoreCase))
                {
                    p++;
                    continue;
                }
                wanted[t[p]] = Unquote(t[p + 2]);
                p += 3;
            }
            p++;
            return f["properties"] is JArray properties && properties.Any(x => wanted.All(w => string.Equals((string)x[w.Key], w.Value, StringComparison.Ordinal)));
        }
        if (t[p] == "(")
        {
            p++;
            var value = Or(t, ref p, f);
            p++;
            return value;
        }
        var left = t[p++];
        var op = t[p++].ToLowerInvariant();
        var right = t[p++];
        if (op == "in")
        {
            var value = Unquote(left);
            // Only parents and owners are known here. Any other collection gives false, including
            // writers and readers, which the Drive API accepts.
            return right switch
            {
                "parents" => f["parents"] is JArray parents
                    ? parents.Any(x => (string)x["id"] == value || value == "root" && (bool?)x["isRoot"] == true)
                    : value == "root",
                "owners" => value == "me"
                    ? (bool?)f["ownedByMe"] == true
                    : f["owners"] is JArray owners && owners.Any(o => string.Equals((string)o["emailAddress"], value, StringComparison.OrdinalIgnoreCase)),
                _ => false,
            };
        }
        var actual = left == "trashed" ? ((bool?)f["labels"]?["trashed"] ?? false).ToString().ToLowerInvariant() : (string)f[left];
        var expected = right.StartsWith('\'') ? Unquote(right) : right.ToLowerInvariant();
        // Operators such as < or >, which the Drive API accepts for dates, give false here.
        return op switch
        {
            "=" => actual == expected,
            "!=" => actual != expected,
            "contains" => actual?.Contains(expected, StringComparison.OrdinalIgnoreCase) == true,
            _ => false,
        };
    }

    private static string Unquote(string token) => token.StartsWith('\'') ? token[1..^1] : token;

    private static List<string> Tokenize(string query)
    {
        var tokens = new List<string>();
        for (var i = 0; i < query.Length;)
        {
            var c = query[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
            }
            else if (c is '(' or ')' or '=' or '{' or '}')
            {
                tokens.Add(c.ToString());
                i++;
            }
            else if (c == '!' && i + 1 < query.Length && query[i + 1] == '=')
            {
                tokens.Add("!=");
                i += 2;
            }
            else if (c == '\'')
            {
                var text = new System.Text.StringBuilder("'");
                for (i++; i < query.Length && query[i] != '\''; i++)
                {
                    text.Append(query[i] == '\\' && i + 1 < query.Length ? query[++i] : query[i]);
                }
                tokens.Add(text.Append('\'').ToString());
                i++;
            }
            else
            {
                var start = i;
                while (i < query.Length && !char.IsWhiteSpace(query[i]) && query[i] is not ('(' or ')' or '=' or '!' or '\'' or '{' or '}'))
                {
                    i++;
                }
                tokens.Add(query[start..i]);
            }
        }
        return tokens;
    }
}
