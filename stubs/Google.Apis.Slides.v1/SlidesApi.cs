// Stands in for the Slides API's server side (see SlidesService.cs): what the local folder does with its calls.
// A presentation is a file of the caller's Drive (see EditorFiles.cs): an uploaded PowerPoint file is read into its
// slides' shapes and their text runs with their links. A batch update replaces text in its text runs (replaceAllText) and sets the
// link of a shape, image or line found by object id (update...Properties), and edits the text run at a given index
// (updateTextStyle, deleteText, insertText): the requests that the callers send.
using System.Net;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Google.Apis.Slides.v1;

internal sealed class SlidesApi() : LocalApi("v1/", "drive")
{
    public override bool KeepsUsersApart => true;

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["presentations", _] && call.Method == "GET")
        {
            return Presentation(call, s[1]);
        }
        if (s is ["presentations", _] && s[1].EndsWith(":batchUpdate"))
        {
            var path = new[] { "presentations", s[1][..^":batchUpdate".Length] };
            var presentation = Presentation(call, path[1]);
            var replies = new JArray();
            foreach (JObject request in (JArray)call.Body["requests"])
            {
                if (request["replaceAllText"] is { } replace)
                {
                    replies.Add(new JObject { ["replaceAllText"] = new JObject { ["occurrencesChanged"] = ReplaceAll(presentation, replace) } });
                    continue;
                }
                var (name, update) = request.Properties().Select(p => (p.Name, p.Value)).First();
                if (name is "updateTextStyle" or "deleteText" or "insertText")
                {
                    EditRun(presentation, name, update);
                    replies.Add(new JObject());
                    continue;
                }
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
            EditorFiles.Write(call, path[1], presentation);
            return new JObject { ["presentationId"] = path[1], ["replies"] = replies };
        }
        return Rest(call);
    }

    protected override string IdField(string[] collection) => "presentationId";

    private static JObject Presentation(LocalCall call, string id)
    {
        var presentation = EditorFiles.Read(call, id, (content, title) => new JObject
        {
            ["title"] = title, ["slides"] = EditorFiles.IsPackage(content) ? FromPowerPoint(content) : new JArray(),
        });
        presentation["presentationId"] = id;
        return presentation;
    }

    /// <summary>The slides of a PowerPoint file: each shape's text runs (a paragraph's ending in a newline) and their links.</summary>
    private static JArray FromPowerPoint(byte[] content)
    {
        using var powerPoint = PresentationDocument.Open(new MemoryStream(content), false);
        var part = powerPoint.PresentationPart;
        return new JArray(part.Presentation.SlideIdList.Elements<P.SlideId>().Select(slideId =>
        {
            var slide = (SlidePart)part.GetPartById(slideId.RelationshipId);
            var shapes = slide.Slide.Descendants<P.Shape>().Where(shape => shape.TextBody != null).Select(shape =>
            {
                var index = 0;
                var elements = new JArray(shape.TextBody.Elements<A.Paragraph>().SelectMany(p => p.Elements<A.Run>()
                        .Select(r => (r.Text?.Text ?? "", r.RunProperties?.GetFirstChild<A.HyperlinkOnClick>()?.Id?.Value))
                        .Select(r => (r.Item1, r.Value == null ? null : slide.HyperlinkRelationships.FirstOrDefault(h => h.Id == r.Value)?.Uri.ToString()))
                        .Append(("\n", null)))
                    .Select(r => EditorFiles.Run(ref index, r.Item1, r.Item2, "style")));
                return new JObject
                {
                    ["objectId"] = "shape" + shape.NonVisualShapeProperties.NonVisualDrawingProperties.Id.Value,
                    ["shape"] = new JObject { ["text"] = new JObject { ["textElements"] = elements } },
                };
            });
            return new JObject { ["objectId"] = "slide" + slideId.Id.Value, ["pageElements"] = new JArray(shapes) };
        }));
    }

    /// <summary>
    /// Edits the text run that starts at the request's index in an object's text (or a table
    /// cell's); the callers edit whole runs, last first. updateTextStyle sets its style (all of it
    /// for fields "*", else its link), deleteText cuts the range's length from its front,
    /// insertText puts text before it. The indices of later runs are not renumbered.
    /// </summary>
    private static void EditRun(JObject presentation, string name, JToken edit)
    {
        var element = presentation.SelectTokens("$..pageElements[*]").Concat(presentation.SelectTokens("$..children[*]"))
            .OfType<JObject>().FirstOrDefault(e => (string)e["objectId"] == (string)edit["objectId"])
            ?? throw new LocalApiException(HttpStatusCode.BadRequest, "No object " + edit["objectId"]);
        var text = edit["cellLocation"] is { } cell
            ? element["table"]?["tableRows"]?[(int)cell["rowIndex"]]?["tableCells"]?[(int)cell["columnIndex"]]?["text"]
            : element["shape"]?["text"];
        var start = (int?)edit["textRange"]?["startIndex"] ?? (int?)edit["insertionIndex"] ?? -1;
        var textElement = text?["textElements"]?.OfType<JObject>().FirstOrDefault(e => e["textRun"] != null && (int?)e["startIndex"] == start)
            ?? throw new LocalApiException(HttpStatusCode.BadRequest, $"No text run at {start} in {edit["objectId"]}");
        var run = (JObject)textElement["textRun"];
        var content = (string)run["content"] ?? "";
        switch (name)
        {
            case "updateTextStyle" when (string)edit["fields"] == "*":
                run["style"] = edit["style"];
                break;
            case "updateTextStyle":
                run["style"] ??= new JObject();
                run["style"]["link"] = edit["style"]?["link"];
                break;
            case "deleteText":
                content = content[Math.Min(content.Length, (int)edit["textRange"]["endIndex"] - start)..];
                break;
            default:
                content = (string)edit["text"] + content;
                break;
        }
        run["content"] = content;
        textElement["endIndex"] = start + content.Length;
    }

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
