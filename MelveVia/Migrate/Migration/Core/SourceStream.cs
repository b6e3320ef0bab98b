/*
 * Wraps a stream delegate as a disposable source whose Dispose does nothing.
 */
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core;

public class SourceStream(GetSourceStreamDelegate stream) : IDisposableSourceStream
{
    public void Dispose()
    {
        // Nothing special to dispose here.
    }

    public GetSourceStreamDelegate Stream { get; } = stream;
}
