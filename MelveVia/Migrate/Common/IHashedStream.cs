/*
 * Pairs a readable stream with source and destination hash strings.
 */
using System.IO;

namespace MelveVia.Migrate.Common
{
    public interface IHashedStream
    {
        Stream Stream { get; }
        string SourceHash { get; }
        string DestinationHash { get; }
    }
}
