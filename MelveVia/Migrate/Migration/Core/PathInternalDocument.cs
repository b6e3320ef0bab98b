/*
 * Pairs a path with an InternalDocument; both properties can be changed after construction.
 */
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core
{
    public class PathInternalDocument
    {
        public PathInternalDocument(string path, InternalDocument document)
        {
            Path = path;
            Document = document;
        }

        public string Path { get; set; }

        public InternalDocument Document { get; set; }
    }
}
