// Stands in for the Drive API v2's server side (see DriveService.cs): what the local folder does with its calls.
// One store is one user's drive (the user whose token the call carries): 'root' and 'appdata' are its two top
// folders, and a file without parents lies in root; a new file is that user's, who may download it. About tells
// the domain's sharing policy as stored in about.json (Google's default, allowed with a warning, until then).
// Lists answer the q filters that the callers write (see DriveQuery).
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Drive.v2;

internal sealed class DriveApi() : LocalApi("drive/v2/", "drive")
{
    private const string FolderType = "application/vnd.google-apps.folder";

    public override bool KeepsUsersApart => true;

    protected override string ItemsField(string[] collection) => "items";

    protected override string IdField(string[] collection) => collection[^1] == "comments" ? "commentId" : "id";

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        switch (s[0])
        {
            case "about" when call.Method == "GET":
                var about = new JObject { ["rootFolderId"] = "root", ["domainSharingPolicy"] = "allowedWithWarning", ["canCreateDrives"] = true };
                about.Merge(call.Store.Read(s));
                return about;
            case "permissionIds" when s.Length == 2:
                return new JObject { ["id"] = PermissionId(s[1]) };
            case "files" when s.Length == 2 && call.Method == "GET" && s[1] is "root" or "appdata":
                return call.Store.Read(s) ?? new JObject { ["id"] = s[1], ["title"] = s[1], ["mimeType"] = FolderType };
            case "files" when s.Length == 3 && call.Method == "POST" && s[2] == "copy":
                return Copy(call, s[1]);
            case "files" when s.Length == 3 && call.Method == "POST" && s[2] == "touch":
                return Merge(call, s[..2], new JObject { ["modifiedDate"] = Now() });
            case "files" when s.Length == 3 && call.Method == "POST" && s[2] == "permissions":
                var permission = call.Body;
                var holder = (string)permission["value"] ?? (string)permission["emailAddress"] ?? (string)permission["domain"] ?? (string)permission["type"];
                permission["id"] = PermissionId(holder);
                if ((string)permission["type"] is "user" or "group")
                {
                    permission["emailAddress"] ??= holder;
                }
                if ((string)permission["role"] == "owner")
                {
                    // Making someone the owner hands the file over to them.
                    Merge(call.With(s[..2]), s[..2], new JObject
                    {
                        ["owners"] = new JArray(new JObject { ["emailAddress"] = holder, ["displayName"] = permission["name"] ?? holder }),
                        ["ownedByMe"] = false,
                    });
                }
                return Create(call, s, permission);
        }
        return Rest(call);
    }

    protected override bool Include(LocalCall call, string[] collection, JObject item) =>
        collection.Length != 1 || collection[0] != "files" || string.IsNullOrEmpty(call["q"]) || DriveQuery.Matches(call["q"], item);

    protected override void Stamp(LocalCall call, JObject item, bool created)
    {
        if (call.Segments[0] != "files" || call.Segments.Length > 2)
        {
            return;
        }
        if (created)
        {
            item["createdDate"] ??= Now();
            item["modifiedDate"] ??= Now();
            item["parents"] ??= new JArray(new JObject { ["id"] = "root", ["isRoot"] = true });
            item["labels"] ??= new JObject { ["trashed"] = false };
            item["ownedByMe"] ??= true;
            item["owners"] ??= new JArray(new JObject
            {
                ["emailAddress"] = call.User, ["displayName"] = call.User, ["permissionId"] = PermissionId(call.User), ["isAuthenticatedUser"] = true,
            });
            item["capabilities"] ??= new JObject { ["canDownload"] = true };
            item["version"] = 1;
        }
        else
        {
            if (call["setModifiedDate"] != "true")
            {
                item["modifiedDate"] = Now();
            }
            item["version"] = (long?)item["version"] + 1 ?? 1;
        }
        if (call.Media != null)
        {
            item["fileSize"] = call.Media.Length;
            item["quotaBytesUsed"] = call.Media.Length;
            item["md5Checksum"] = Convert.ToHexString(MD5.HashData(call.Media)).ToLowerInvariant();
            item["mimeType"] ??= call.MediaType;
            item["downloadUrl"] = new Uri(call.Origin, $"drive/v2/files/{item["id"]}?alt=media").ToString();
        }
    }

    private JObject Copy(LocalCall call, string sourceId)
    {
        var copy = (JObject)Get(call, new[] { "files", sourceId }).DeepClone();
        copy.Remove("id");
        copy.Remove("createdDate");
        copy.Remove("modifiedDate");
        copy.Merge(call.Body ?? new JObject(), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        var created = Create(call, new[] { "files" }, copy);
        var media = call.Store.ReadMedia(new[] { "files", sourceId });
        if (media != null)
        {
            call.Store.WriteMedia(new[] { "files", (string)created["id"] }, media);
        }
        return created;
    }

    /// <summary>A permission's id follows from whom it grants, so the same person always has the same id.</summary>
    private static string PermissionId(string holder) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes((holder ?? "").ToLowerInvariant())))[..20];

    private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
}
