// Stands in for the Google Chat API's server side (see HangoutsChatService.cs): what the local folder does with
// its calls. Spaces, their messages, reactions and members are named by resource name; a message created with a
// messageId takes it into its name; attachments are kept as media and fetched back through media/{resourceName}.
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
                return Page(call, "spaces", call.Store.List(new[] { "spaces" }));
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
        }
        return Rest(call);
    }
}
