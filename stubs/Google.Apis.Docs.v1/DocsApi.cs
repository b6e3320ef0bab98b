// Stands in for the Docs API's server side (see DocsService.cs): what the local folder does with its calls.
// A document is a file of the caller's Drive (see EditorFiles.cs): an uploaded Word file is read into its
// paragraphs and their text runs with their links, text into a paragraph a line. A batch update replaces text in
// every text run of every tab, header, footer and footnote (replaceAllText), and edits the text run at a given
// index (updateTextStyle, deleteContentRange, insertText): the requests that the callers send.
using System.Net;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Google.Apis.Docs.v1;

internal sealed class DocsApi() : LocalApi("v1/", "drive")
{
    public override bool KeepsUsersApart => true;

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["documents", _] && call.Method == "GET")
        {
            return Document(call, s[1]);
        }
        if (s is ["documents", _] && s[1].EndsWith(":batchUpdate"))
        {
            var path = new[] { "documents", s[1][..^":batchUpdate".Length] };
            var document = Document(call, path[1]);
            var replies = new JArray();
            foreach (var request in (JArray)call.Body["requests"])
            {
                if (request["replaceAllText"] is { } replace)
                {
                    replies.Add(new JObject { ["replaceAllText"] = new JObject { ["occurrencesChanged"] = EditorText.ReplaceAll(document, replace) } });
                    continue;
                }
                EditRun(document, (JObject)request);
                replies.Add(new JObject());
            }
            EditorFiles.Write(call, path[1], document);
            return new JObject { ["documentId"] = path[1], ["replies"] = replies };
        }
        return Rest(call);
    }

    protected override string IdField(string[] collection) => "documentId";

    private static JObject Document(LocalCall call, string id)
    {
        var document = EditorFiles.Read(call, id, (content, title) => new JObject
        {
            ["title"] = title,
            ["body"] = new JObject { ["content"] = Paragraphs(EditorFiles.IsPackage(content) ? FromWord(content) : FromText(content)) },
        });
        document["documentId"] = id;
        return document;
    }

    /// <summary>The paragraphs of a Word file, each its runs' text and link.</summary>
    private static IEnumerable<(string text, string url)[]> FromWord(byte[] content)
    {
        using var word = WordprocessingDocument.Open(new MemoryStream(content), false);
        var main = word.MainDocumentPart;
        return main.Document.Body.Descendants<W.Paragraph>().Select(p => p.Descendants<W.Run>()
            .Select(r => (string.Concat(r.Elements<W.Text>().Select(t => t.Text)), r.Ancestors<W.Hyperlink>().FirstOrDefault()?.Id?.Value))
            .Where(r => r.Item1.Length > 0)
            .Select(r => (r.Item1, r.Value == null ? null : main.HyperlinkRelationships.FirstOrDefault(h => h.Id == r.Value)?.Uri.ToString()))
            .ToArray()).ToList();
    }

    private static IEnumerable<(string text, string url)[]> FromText(byte[] content) =>
        content.Length == 0 ? [] : Encoding.UTF8.GetString(content).TrimEnd('\n').Split('\n')
            .Select(l => l.TrimEnd('\r') is { Length: > 0 } line ? new[] { (line, (string)null) } : []);

    /// <summary>Paragraphs as the body's structural elements, indexed from 1, each ending in a newline.</summary>
    private static JArray Paragraphs(IEnumerable<(string text, string url)[]> paragraphs)
    {
        var index = 1;
        var content = new JArray();
        foreach (var runs in paragraphs)
        {
            var start = index;
            var elements = new JArray(runs.Append(("\n", null)).Select(r => EditorFiles.Run(ref index, r.text, r.url, "textStyle")));
            content.Add(new JObject { ["startIndex"] = start, ["endIndex"] = index, ["paragraph"] = new JObject { ["elements"] = elements } });
        }
        return content;
    }

    /// <summary>
    /// Edits the text run that starts at the request's index (the callers edit whole runs, last
    /// first): updateTextStyle sets its style (all of it for fields "*", else its link),
    /// deleteContentRange cuts the range's length from its front, insertText puts text before it.
    /// The indices of later runs are not renumbered.
    /// </summary>
    private static void EditRun(JObject document, JObject request)
    {
        var (name, edit) = request.Properties().Select(p => (p.Name, p.Value)).First();
        var range = edit["range"] ?? edit["location"];
        var start = (int?)range?["startIndex"] ?? (int?)range?["index"] ?? -1;
        var root = range?["tabId"] is { } tabId
            ? document.SelectTokens("$..tabs[*]").FirstOrDefault(t => (string)t["tabProperties"]?["tabId"] == (string)tabId)?["documentTab"]
            : document;
        var segment = range?["segmentId"] is { } segmentId
            ? root?["headers"]?[(string)segmentId] ?? root?["footers"]?[(string)segmentId] ?? root?["footnotes"]?[(string)segmentId]
            : root?["body"];
        var element = segment?.SelectTokens("$..elements[*]").OfType<JObject>()
            .FirstOrDefault(e => e["textRun"] != null && (int?)e["startIndex"] == start)
            ?? throw new LocalApiException(HttpStatusCode.BadRequest, $"No text run at {start}: {request}");
        var run = (JObject)element["textRun"];
        var content = (string)run["content"] ?? "";
        switch (name)
        {
            case "updateTextStyle" when (string)edit["fields"] == "*":
                run["textStyle"] = edit["textStyle"];
                break;
            case "updateTextStyle":
                run["textStyle"] ??= new JObject();
                run["textStyle"]["link"] = edit["textStyle"]?["link"];
                break;
            case "deleteContentRange":
                content = content[Math.Min(content.Length, (int)range["endIndex"] - start)..];
                break;
            case "insertText":
                content = (string)edit["text"] + content;
                break;
            default:
                throw new LocalApiException(HttpStatusCode.BadRequest, "Not served here: " + name);
        }
        run["content"] = content;
        element["endIndex"] = start + content.Length;
    }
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
