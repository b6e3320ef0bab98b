/*
 * A disposable holder of a delegate that opens a document's stream, optionally for a from/to
 * range.
 */
using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    public delegate Stream GetSourceStreamDelegate(InternalDocument document, long from = 0, long to = 0);

    public interface IDisposableSourceStream : IDisposable
    {
        GetSourceStreamDelegate Stream { get; }
    }
}
