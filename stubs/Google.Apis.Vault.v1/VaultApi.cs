// Stands in for the Vault API's server side (see VaultService.cs): what the local folder does with its calls.
// Matters open when made, close and delete by state; holds and exports are kept under their matter. A mail export
// completes at once: the accounts' messages in the Gmail stand-in's store and their messages in the Chat stand-in's
// spaces (as chats, label CHAT), within its dates and matching its terms (Gmail's search terms, is:chat, AND), go
// into an mbox in a zip, with a metadata XML (each message's id and labels) and a counts CSV, as the files of its
// cloudStorageSink in the Cloud Storage stand-in (LocalStorageServer.cs). A Drive export likewise zips the accounts'
// files in the Drive stand-in's store (each "<title>_<id><extension>"), modified within its dates, owned by the
// account for "owner:me" and trashed ones alone for "in:trash", with a metadata XML (each file's id, title, owner,
// collaborators, viewers and dates, and its file in the zip). Other corpora complete with no files.
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Google.Apis.Gmail.v1;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Vault.v1;

internal sealed class VaultApi() : LocalApi("v1/", "vault")
{
    protected override string IdField(string[] collection) => collection[^1] switch
    {
        "matters" => "matterId",
        "holds" => "holdId",
        _ => "id",
    };

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["matters"] && call.Method == "POST")
        {
            call.Body["state"] = "OPEN";
        }
        if (s is ["matters", _] && s[1].EndsWith(":close") && call.Method == "POST")
        {
            return new JObject { ["matter"] = Merge(call, new[] { "matters", s[1][..^":close".Length] }, new JObject { ["state"] = "CLOSED" }) };
        }
        if (s is ["matters", _] && call.Method == "DELETE")
        {
            return Merge(call, s, new JObject { ["state"] = "DELETED" });
        }
        if (s is ["matters", _, "exports"] && call.Method == "POST")
        {
            call.Body["matterId"] = s[1];
            var export = Create(call, s, call.Body);
            // Completes at once, where the Vault API answers IN_PROGRESS and finishes the export
            // later.
            export["status"] = "COMPLETED";
            export["cloudStorageSink"] = new JObject
            {
                ["files"] = (string)export["query"]?["corpus"] switch { "MAIL" => MailFiles(export), "DRIVE" => DriveFiles(export), _ => new JArray() },
            };
            call.Store.Write(s.Append((string)export["id"]), export);
            return export;
        }
        return Rest(call);
    }

    private static JArray MailFiles(JObject export)
    {
        var query = export["query"];
        var from = (DateTimeOffset?)query["startTimeDateTimeOffset"] ?? DateTimeOffset.MinValue;
        var to = (DateTimeOffset?)query["endTimeDateTimeOffset"] ?? DateTimeOffset.MaxValue;
        var terms = ((string)query["terms"] ?? "").Replace(" AND ", " ");
        var gmail = LocalStore.For(new Uri("https://gmail.googleapis.com/"), "gmail");
        var chat = LocalStore.For(new Uri("https://chat.googleapis.com/"), "chat");
        var mbox = new StringBuilder();
        var metadata = new XElement("Documents");
        var counts = new StringBuilder("Email,AccountStatus,SuccessCount,MessageErrorCount,ChatErrorCount\n");
        foreach (var email in query["accountInfo"]?["emails"]?.Values<string>() ?? Enumerable.Empty<string>())
        {
            var labels = gmail.List(new[] { "users", email, "labels" });
            var messages = gmail.List(new[] { "users", email, "messages" }).Concat(Chats(chat, email))
                .Where(m => DateTimeOffset.FromUnixTimeMilliseconds((long)m["internalDate"]) is var date && date >= from && date < to)
                .Select(m => (m, source: GmailApi.FromBase64Url((string)m["raw"])))
                .Where(x => GmailQuery.Matches(terms, x.m, GmailApi.Headers(x.source), labels))
                .ToList();
            foreach (var (message, source) in messages)
            {
                var text = Encoding.UTF8.GetString(source).Replace("\r\n", "\n");
                mbox.Append("From ").Append(email).Append(' ').Append(DateTimeOffset.FromUnixTimeMilliseconds((long)message["internalDate"]).ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture)).Append('\n')
                    .Append(System.Text.RegularExpressions.Regex.Replace(text, "^(>*From )", ">$1", System.Text.RegularExpressions.RegexOptions.Multiline)).Append(text.EndsWith('\n') ? "\n" : "\n\n");
                var names = ((JArray)message["labelIds"]).Values<string>()
                    .Select(id => labels.FirstOrDefault(l => (string)l["id"] == id)?["name"]?.ToString() ?? "^" + id);
                metadata.Add(new XElement("Document", new XAttribute("DocID", message["id"]), new XElement("Tags",
                    Tag("Rfc822MessageId", GmailApi.Headers(source).FirstOrDefault(h => h.name.Equals("Message-ID", StringComparison.OrdinalIgnoreCase)).value?.Trim()),
                    Tag("Labels", string.Join(",", names)))));
            }
            // Reports each account as Exported with fixed zero error counts, where the Vault API
            // counts the failures it meets.
            counts.Append(email).Append(",Exported,").Append(messages.Count).Append(",0,0\n");
        }
        var id = (string)export["id"];
        var bucket = "vault-" + export["matterId"];
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            // Always one mbox, whatever mailOptions.exportFormat asks, where the Vault API can
            // also write PST.
            using var entry = archive.CreateEntry(id + "-1.mbox").Open();
            entry.Write(Encoding.UTF8.GetBytes(mbox.ToString()));
        }
        return new JArray(
            File(LocalStorageApi.Put(bucket, id + "-1.zip", zip.ToArray(), "application/zip")),
            File(LocalStorageApi.Put(bucket, id + "-metadata.xml", Encoding.UTF8.GetBytes(new XElement("Root", new XElement("Batch", metadata)).ToString()), "text/xml")),
            File(LocalStorageApi.Put(bucket, id + "-counts.csv", Encoding.UTF8.GetBytes(counts.ToString()), "text/csv")));
    }

    private static JArray DriveFiles(JObject export)
    {
        var query = export["query"];
        var from = (DateTimeOffset?)query["startTimeDateTimeOffset"] ?? DateTimeOffset.MinValue;
        var to = (DateTimeOffset?)query["endTimeDateTimeOffset"] ?? DateTimeOffset.MaxValue;
        var terms = (string)query["terms"] ?? "";
        var metadata = new XElement("Documents");
        var id = (string)export["id"];
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            foreach (var email in query["accountInfo"]?["emails"]?.Values<string>() ?? Enumerable.Empty<string>())
            {
                var drive = LocalStore.For(new Uri("https://www.googleapis.com/"), "drive", email);
                foreach (var file in drive.List(new[] { "files" }))
                {
                    var path = new[] { "files", (string)file["id"] };
                    var content = drive.ReadMedia(path);
                    var modified = (DateTimeOffset?)file["modifiedDate"] ?? DateTimeOffset.MinValue;
                    var owned = file["owners"]?.Any(o => string.Equals((string)o["emailAddress"], email, StringComparison.OrdinalIgnoreCase)) == true;
                    if (content == null || modified < from || modified >= to || terms.Contains("owner:me") && !owned
                        || ((bool?)file["labels"]?["trashed"] == true) != terms.Contains("in:trash"))
                    {
                        continue;
                    }
                    var title = (string)file["title"] ?? (string)file["id"];
                    var name = Path.GetFileNameWithoutExtension(title) + "_" + file["id"] + Path.GetExtension(title);
                    using (var entry = archive.CreateEntry(name).Open())
                    {
                        entry.Write(content);
                    }
                    var permissions = drive.List(path.Append("permissions").ToArray());
                    string Holders(params string[] roles) => string.Join(";", permissions.Where(p => roles.Contains((string)p["role"])).Select(p => (string)p["emailAddress"]));
                    metadata.Add(new XElement("Document", new XAttribute("DocID", file["id"]),
                        new XElement("Tags", Tag("#Title", title), Tag("#Author", (string)file["owners"]?.FirstOrDefault()?["emailAddress"]),
                            Tag("Collaborators", Holders("writer")), Tag("Viewers", Holders("reader", "commenter")),
                            Tag("#DateCreated", ((DateTimeOffset?)file["createdDate"])?.ToString("o")), Tag("#DateModified", modified.ToString("o"))),
                        new XElement("Files", new XElement("File", new XElement("ExternalFile", new XAttribute("FileName", name), new XAttribute("Hash", (string)file["md5Checksum"] ?? ""))))));
                }
            }
        }
        var bucket = "vault-" + export["matterId"];
        return new JArray(
            File(LocalStorageApi.Put(bucket, id + "-1.zip", zip.ToArray(), "application/zip")),
            File(LocalStorageApi.Put(bucket, id + "-metadata.xml", Encoding.UTF8.GetBytes(new XElement("Root", new XElement("Batch", metadata)).ToString()), "text/xml")));
    }

    /// <summary>The messages of the spaces the account is a member of, as RFC 822 chats that Gmail would hold.</summary>
    private static IEnumerable<JObject> Chats(LocalStore chat, string email) =>
        chat.List(new[] { "spaces" })
            .Where(space => chat.List(((string)space["name"] + "/members").Split('/'))
                .Any(m => string.Equals((string)m["member"]?["name"], "users/" + email, StringComparison.OrdinalIgnoreCase)))
            .SelectMany(space => chat.List(((string)space["name"] + "/messages").Split('/')).Select(message =>
            {
                var sent = DateTimeOffset.TryParse((string)message["createTime"], out var time) ? time : DateTimeOffset.UtcNow;
                var sender = ((string)message["sender"]?["name"])?.Replace("users/", "") ?? email;
                var source = $"Message-ID: <{((string)message["name"]).Replace('/', '.')}@chat.google.com>\r\nFrom: {sender}\r\n"
                    + $"Subject: {space["displayName"]}\r\nDate: {sent:R}\r\nContent-Type: text/plain; charset=UTF-8\r\n\r\n{message["text"]}\r\n";
                return new JObject
                {
                    ["id"] = message["name"], ["labelIds"] = new JArray("CHAT"), ["internalDate"] = sent.ToUnixTimeMilliseconds(),
                    ["raw"] = GmailApi.ToBase64Url(Encoding.UTF8.GetBytes(source)),
                };
            }));

    private static XElement Tag(string name, string value) =>
        new("Tag", new XAttribute("TagName", name), new XAttribute("TagDataType", "Text"), new XAttribute("TagValue", value ?? ""));

    private static JObject File(JObject item) => new()
    {
        ["bucketName"] = item["bucket"], ["objectName"] = item["name"], ["size"] = long.Parse((string)item["size"]), ["md5Hash"] = item["md5Hash"],
    };
}
