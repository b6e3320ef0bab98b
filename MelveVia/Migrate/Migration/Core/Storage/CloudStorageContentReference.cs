/*
 * Holds cloud storage references: one object's name, URI, content type and metadata, plus a pair
 * tying a file object to its JSON metadata object.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.Storage;

public class CloudStorageContentReference
{
    public string ObjectName { get; set; }

    public string Uri { get; set; }

    public string ContentType { get; set; }

    public IDictionary<string, string> MetaData { get; set; }
}

public class CloudStorageContentReferences
{
    public string HashedId { get; set; }

    public CloudStorageContentReference File { get; set; }

    public CloudStorageContentReference Json { get; set; }
}
