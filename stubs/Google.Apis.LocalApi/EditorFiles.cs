// Shared by the Docs, Sheets and Slides stand-ins: an editor's document is a file of the caller's Drive (the Drive
// stand-in's store of that user, see DriveApi.cs), whose content is the editor's JSON resource once the editor has
// written it; until then the editor reads the file's content (the Office file or text it was uploaded from, converted
// on upload, or none) into its form.
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs.GoogleApis;

public static class EditorFiles
{
    /// <summary>The document's resource; open reads a content that is not yet one (with the file's title).</summary>
    public static JObject Read(LocalCall call, string id, Func<byte[], string, JObject> open)
    {
        var path = new[] { "files", id };
        var file = call.Store.Read(path) ?? throw call.NotFound();
        var content = call.Store.ReadMedia(path) ?? Array.Empty<byte>();
        return content.Length > 0 && content[0] == '{' ? JObject.Parse(Encoding.UTF8.GetString(content)) : open(content, (string)file["title"]);
    }

    /// <summary>True for an Office file (a zip package).</summary>
    public static bool IsPackage(byte[] content) => content.Length > 1 && content[0] == 'P' && content[1] == 'K';

    public static void Write(LocalCall call, string id, JObject resource)
    {
        var content = Encoding.UTF8.GetBytes(resource.ToString());
        var path = new[] { "files", id };
        var file = call.Store.Read(path) ?? throw call.NotFound();
        file["fileSize"] = content.Length;
        file["modifiedDate"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        file["version"] = (long?)file["version"] + 1 ?? 1;
        call.Store.Write(path, file);
        call.Store.WriteMedia(path, content);
    }

    /// <summary>A text run of the given kind ("textRun" with "textStyle" in Docs, "style" in Slides) at an index, which it moves on.</summary>
    public static JObject Run(ref int index, string text, string url, string styleField)
    {
        var run = new JObject
        {
            ["startIndex"] = index, ["endIndex"] = index + text.Length,
            ["textRun"] = new JObject { ["content"] = text, [styleField] = url == null ? new JObject() : new JObject { ["link"] = new JObject { ["url"] = url } } },
        };
        index += text.Length;
        return run;
    }
}
