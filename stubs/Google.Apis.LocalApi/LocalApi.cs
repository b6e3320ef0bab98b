// Shared by the Google API stand-ins (see LocalApiService.cs): what one API does with a REST call.
// The plain REST forms are common to all: POST to a collection creates, GET lists (paged) or reads,
// PUT replaces, PATCH merges, DELETE removes. Each stand-in adds its own custom methods and filters.
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs.GoogleApis;

public class LocalApi(string prefix, string name)
{
    /// <summary>The API's name, which names its folder in the store.</summary>
    public string Name { get; } = name;

    /// <summary>True where each user has a store of their own (LocalStore.For's user folder).</summary>
    public virtual bool KeepsUsersApart => false;

    public string[] Route(string path)
    {
        if (path.StartsWith(prefix, StringComparison.Ordinal))
        {
            path = path.Substring(prefix.Length);
        }
        return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    }

    public virtual JToken Handle(LocalCall call) => Rest(call);

    /// <summary>The name of the field that holds an item's id in this collection.</summary>
    protected virtual string IdField(string[] collection) => "id";

    /// <summary>True where the id field holds the item's whole resource name ("spaces/AAA").</summary>
    protected virtual bool IdIsResourceName(string[] collection) => false;

    /// <summary>The name of the list response's field that holds the items.</summary>
    protected virtual string ItemsField(string[] collection) => collection[^1];

    protected virtual bool Include(LocalCall call, string[] collection, JObject item) => true;

    protected JToken Rest(LocalCall call)
    {
        var segments = call.Segments;
        if (segments.Length == 0 || segments[^1].Contains(':'))
        {
            throw new LocalApiException(HttpStatusCode.BadRequest, "Not served here: " + call.Method + " " + call.Path);
        }
        if (segments.Length % 2 == 1)
        {
            return call.Method switch
            {
                "GET" => List(call, segments),
                "POST" => Create(call, segments, call.Body ?? new JObject()),
                _ => throw new LocalApiException(HttpStatusCode.MethodNotAllowed, call.Method + " " + call.Path),
            };
        }
        switch (call.Method)
        {
            case "GET":
                return call["alt"] == "media" ? ReadMedia(call, segments) : Get(call, segments);
            case "PUT":
                return Replace(call, segments, call.Body ?? new JObject());
            case "PATCH":
                return Merge(call, segments, call.Body ?? new JObject());
            case "DELETE":
                if (!call.Store.Delete(segments))
                {
                    throw call.NotFound();
                }
                return null;
            default:
                throw new LocalApiException(HttpStatusCode.MethodNotAllowed, call.Method + " " + call.Path);
        }
    }

    protected JObject Get(LocalCall call, string[] path) => call.Store.Read(path) ?? throw call.NotFound();

    protected JToken ReadMedia(LocalCall call, string[] path)
    {
        var item = Get(call, path);
        var content = call.Store.ReadMedia(path) ?? throw new LocalApiException(HttpStatusCode.NotFound, "No content: " + call.Path);
        return new LocalMedia(content, (string)item["mimeType"] ?? (string)item["contentType"]);
    }

    public JObject Create(LocalCall call, string[] collection, JObject item)
    {
        var idField = IdField(collection);
        var id = (string)item[idField];
        if (string.IsNullOrEmpty(id))
        {
            id = call.Store.NewId();
            item[idField] = IdIsResourceName(collection) ? string.Join("/", collection) + "/" + id : id;
        }
        else if (IdIsResourceName(collection))
        {
            id = id.Split('/')[^1];
        }
        var path = collection.Append(id).ToArray();
        Stamp(call, item, true);
        call.Store.Write(path, item);
        if (call.Media != null)
        {
            call.Store.WriteMedia(path, call.Media);
        }
        return item;
    }

    protected JObject Replace(LocalCall call, string[] path, JObject item)
    {
        var existing = call.Store.Read(path);
        var collection = path[..^1];
        item[IdField(collection)] = existing?[IdField(collection)] ?? (IdIsResourceName(collection) ? string.Join("/", path) : path[^1]);
        Stamp(call, item, existing == null);
        call.Store.Write(path, item);
        if (call.Media != null)
        {
            call.Store.WriteMedia(path, call.Media);
        }
        return item;
    }

    protected JObject Merge(LocalCall call, string[] path, JObject changes)
    {
        var item = Get(call, path);
        item.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
        Stamp(call, item, false);
        call.Store.Write(path, item);
        if (call.Media != null)
        {
            call.Store.WriteMedia(path, call.Media);
        }
        return item;
    }

    /// <summary>Sets what the service itself keeps on an item (times, sizes); nothing by default.</summary>
    protected virtual void Stamp(LocalCall call, JObject item, bool created)
    {
    }

    protected JObject List(LocalCall call, string[] collection) =>
        Page(call, ItemsField(collection), call.Store.List(collection).Where(i => Include(call, collection, i)));

    /// <summary>One page of items, as pageToken and maxResults/pageSize ask, with the next page's token.</summary>
    public static JObject Page(LocalCall call, string itemsField, IEnumerable<JObject> items)
    {
        var all = items.ToList();
        var start = int.TryParse(call["pageToken"], out var token) ? token : 0;
        var size = int.TryParse(call["maxResults"] ?? call["pageSize"], out var max) && max > 0 ? max : int.MaxValue;
        var page = all.Skip(start).Take(size).ToList();
        var result = new JObject { [itemsField] = new JArray(page) };
        if ((long)start + page.Count < all.Count)
        {
            result["nextPageToken"] = (start + page.Count).ToString();
        }
        return result;
    }
}
