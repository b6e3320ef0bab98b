// Stands in for the Google Chat API's server side (see HangoutsChatService.cs): what the local folder does with
// its calls. Spaces, their messages, reactions and members are named by resource name; a message created with a
// messageId takes it into its name; attachments are kept as media and fetched back through media/{resourceName}.
// A user lists the spaces they are a member of (the creator of a space outside import mode becomes one); lists
// answer the filter terms (field = "value", also != < > <= >=, joined by AND) and createTime orderBy that the
// callers write, as does the administrator's spaces:search query.
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.HangoutsChat.v1;

internal sealed class HangoutsChatApi() : LocalApi("v1/", "chat")
{
    protected override string IdField(string[] collection) => "name";

    protected override bool IdIsResourceName(string[] collection) => true;

    protected override string ItemsField(string[] collection) => collection[^1] == "members" ? "memberships" : collection[^1];

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        switch (s)
        {
            case ["spaces:setup"]:
                var space = Create(call, new[] { "spaces" }, (JObject)call.Body["space"]);
                foreach (var membership in call.Body["memberships"] as JArray ?? new JArray())
                {
                    Create(call, ((string)space["name"] + "/members").Split('/'), (JObject)membership);
                }
                return space;
            case ["spaces:search"]:
                return Page(call, "spaces", Sort(call, call.Store.List(new[] { "spaces" }).Where(space => Matches(call["query"], space))));
            case ["spaces", _] when s[1].EndsWith(":completeImport"):
                return new JObject { ["space"] = Merge(call, new[] { "spaces", s[1][..^":completeImport".Length] }, new JObject { ["importMode"] = false }) };
            case ["spaces", _, "attachments:upload"]:
                var id = call.Store.NewId();
                var reference = new JObject { ["resourceName"] = "attachments/" + id, ["attachmentUploadToken"] = id };
                call.Store.Write(new[] { "attachments", id }, new JObject { ["name"] = "attachments/" + id, ["contentType"] = call.MediaType, ["filename"] = call.Body?["filename"] });
                call.Store.WriteMedia(new[] { "attachments", id }, call.Media ?? Array.Empty<byte>());
                return new JObject { ["attachmentDataRef"] = reference };
            case ["media", ..]:
                return ReadMedia(call, s[1..]);
            case ["spaces", _, "messages"] when call.Method == "POST":
                var message = call.Body;
                if (call["messageId"] is { } messageId)
                {
                    message["name"] = $"spaces/{s[1]}/messages/{messageId}";
                    message["clientAssignedMessageId"] = messageId;
                }
                message["createTime"] ??= DateTime.UtcNow.ToString("o");
                message["sender"] ??= new JObject { ["type"] = "HUMAN" };
                return Create(call, s, message);
            case ["spaces", _, "members", _] when call.Method == "DELETE":
                var member = Get(call, s);
                call.Store.Delete(s);
                return member;
            case [_] when s[0] != "spaces" && s[0] != "customEmojis" && call.Method == "GET":
                return call.Store.List(new[] { "customEmojis" }).FirstOrDefault(e => (string)e["emojiName"] == s[0]) ?? throw call.NotFound();
        }
        if (s is ["spaces"] && call.Method == "POST")
        {
            call.Body["createTime"] ??= DateTime.UtcNow.ToString("o");
            var created = Create(call, s, call.Body);
            if (call.User != null && (bool?)created["importMode"] != true)
            {
                Create(call, ((string)created["name"] + "/members").Split('/'), new JObject
                {
                    ["member"] = new JObject { ["name"] = "users/" + call.User, ["type"] = "HUMAN" }, ["role"] = "ROLE_MANAGER", ["state"] = "JOINED",
                });
            }
            return created;
        }
        if (s.Length % 2 == 1 && call.Method == "GET")
        {
            var items = call.Store.List(s).Where(item => Matches(call["filter"], item));
            if (s is ["spaces"] && call.User != null)
            {
                items = items.Where(space => call.Store.List(((string)space["name"] + "/members").Split('/'))
                    .Any(m => string.Equals((string)m["member"]?["name"], "users/" + call.User, StringComparison.OrdinalIgnoreCase)));
            }
            return Page(call, ItemsField(s), Sort(call, items));
        }
        return Rest(call);
    }

    /// <summary>True where every term of a filter or query holds for the item; customer terms hold for all.</summary>
    private static bool Matches(string filter, JObject item) => string.IsNullOrWhiteSpace(filter) || Regex.Split(filter, @"\s+AND\s+").All(term =>
    {
        var match = Regex.Match(term.Trim().Trim('(', ')'), @"^([\w.]+)\s*(!=|>=|<=|=|>|<)\s*""?([^""]*)""?$");
        if (!match.Success || match.Groups[1].Value == "customer")
        {
            return true;
        }
        var actual = (string)item.SelectToken(match.Groups[1].Value);
        var expected = match.Groups[3].Value;
        var order = DateTimeOffset.TryParse(actual, out var a) && DateTimeOffset.TryParse(expected, out var e)
            ? a.CompareTo(e)
            : string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);
        return match.Groups[2].Value switch
        {
            "=" => actual != null && order == 0,
            "!=" => order != 0,
            ">" => actual != null && order > 0,
            "<" => actual != null && order < 0,
            ">=" => actual != null && order >= 0,
            _ => actual != null && order <= 0,
        };
    });

    /// <summary>The items in the orderBy's order ("createTime DESC"); as stored without one.</summary>
    private static IEnumerable<JObject> Sort(LocalCall call, IEnumerable<JObject> items)
    {
        var orderBy = call["orderBy"]?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (orderBy is not { Length: > 0 })
        {
            return items;
        }
        Func<JObject, DateTimeOffset> key = item => DateTimeOffset.TryParse((string)item.SelectToken(orderBy[0]), out var when) ? when : DateTimeOffset.MinValue;
        return orderBy.Length > 1 && orderBy[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? items.OrderByDescending(key) : items.OrderBy(key);
    }
}
