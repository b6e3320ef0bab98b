// Stands in for the Slides API's server side (see SlidesService.cs): what the local folder does with its calls.
// A presentation is its stored JSON; a batch update replaces text in its text runs (replaceAllText) and sets the
// link of a shape, image or line found by object id (update...Properties), the requests that the callers send.
using System.Net;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Slides.v1;

internal sealed class SlidesApi() : LocalApi("v1/", "slides")
{
    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["presentations", _] && s[1].EndsWith(":batchUpdate"))
        {
            var path = new[] { "presentations", s[1][..^":batchUpdate".Length] };
            var presentation = Get(call, path);
            var replies = new JArray();
            foreach (JObject request in (JArray)call.Body["requests"])
            {
                if (request["replaceAllText"] is { } replace)
                {
                    replies.Add(new JObject { ["replaceAllText"] = new JObject { ["occurrencesChanged"] = ReplaceAll(presentation, replace) } });
                    continue;
                }
                var (name, update) = request.Properties().Select(p => (p.Name, p.Value)).First();
                var (kind, properties) = name switch
                {
                    "updateShapeProperties" => ("shape", "shapeProperties"),
                    "updateImageProperties" => ("image", "imageProperties"),
                    "updateLineProperties" => ("line", "lineProperties"),
                    _ => throw new LocalApiException(HttpStatusCode.BadRequest, "Not served here: " + name),
                };
                var element = presentation.SelectTokens("$..pageElements[*]").Concat(presentation.SelectTokens("$..children[*]"))
                    .OfType<JObject>().FirstOrDefault(e => (string)e["objectId"] == (string)update["objectId"])
                    ?? throw new LocalApiException(HttpStatusCode.BadRequest, "No object " + update["objectId"]);
                var target = (JObject)(element[kind] ??= new JObject());
                var current = (JObject)(target[properties] ??= new JObject());
                current.Merge(update[properties]);
                replies.Add(new JObject());
            }
            call.Store.Write(path, presentation);
            return new JObject { ["presentationId"] = path[1], ["replies"] = replies };
        }
        return Rest(call);
    }

    protected override string IdField(string[] collection) => "presentationId";

    private static int ReplaceAll(JToken root, JToken request)
    {
        var find = (string)request["containsText"]["text"];
        var replacement = (string)request["replaceText"] ?? "";
        var comparison = (bool?)request["containsText"]["matchCase"] == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        var count = 0;
        foreach (var run in root.SelectTokens("$..textRun").OfType<JObject>())
        {
            var content = (string)run["content"];
            for (var at = string.IsNullOrEmpty(find) || content == null ? -1 : content.IndexOf(find, comparison); at >= 0; at = content.IndexOf(find, at + replacement.Length, comparison))
            {
                content = content[..at] + replacement + content[(at + find.Length)..];
                count++;
            }
            run["content"] = content;
        }
        return count;
    }
}
