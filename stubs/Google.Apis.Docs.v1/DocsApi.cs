// Stands in for the Docs API's server side (see DocsService.cs): what the local folder does with its calls.
// A document is its stored JSON; a batch update replaces text in every text run of every tab, header, footer
// and footnote (replaceAllText, the request that the callers send).
using System.Net;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Docs.v1;

internal sealed class DocsApi() : LocalApi("v1/", "docs")
{
    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["documents", _] && s[1].EndsWith(":batchUpdate"))
        {
            var path = new[] { "documents", s[1][..^":batchUpdate".Length] };
            var document = Get(call, path);
            var replies = new JArray();
            foreach (var request in (JArray)call.Body["requests"])
            {
                var replace = request["replaceAllText"] ?? throw new LocalApiException(HttpStatusCode.BadRequest, "Not served here: " + request);
                replies.Add(new JObject { ["replaceAllText"] = new JObject { ["occurrencesChanged"] = EditorText.ReplaceAll(document, replace) } });
            }
            call.Store.Write(path, document);
            return new JObject { ["documentId"] = path[1], ["replies"] = replies };
        }
        return Rest(call);
    }

    protected override string IdField(string[] collection) => "documentId";
}

/// <summary>Replaces text in the "content" of every text run below a document, as replaceAllText does.</summary>
internal static class EditorText
{
    public static int ReplaceAll(JToken root, JToken request)
    {
        var find = (string)request["containsText"]["text"];
        var replacement = (string)request["replaceText"] ?? "";
        var comparison = (bool?)request["containsText"]["matchCase"] == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        var count = 0;
        foreach (var run in root.SelectTokens("$..textRun").OfType<JObject>())
        {
            var content = (string)run["content"];
            if (string.IsNullOrEmpty(find) || content == null)
            {
                continue;
            }
            for (var at = content.IndexOf(find, comparison); at >= 0; at = content.IndexOf(find, at + replacement.Length, comparison))
            {
                content = content[..at] + replacement + content[(at + find.Length)..];
                count++;
            }
            run["content"] = content;
        }
        return count;
    }
}
