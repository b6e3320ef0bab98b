/*
 * Opens an async content stream for an internal document, given a temp file path, and exposes a
 * concurrent set of strings.
 */
using MelveVia.Migrate.Migration.Core;

using System.IO;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IGraphItemStreamService
{
    Task<Stream> GetStream(InternalDocument document, string tempFile);
    ConcurrentHashSet<string> StreamExceptions { get; }
}
