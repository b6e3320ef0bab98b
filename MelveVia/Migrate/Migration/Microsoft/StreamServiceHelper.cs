using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using Microsoft.Graph;
using NLog;
using Constants = MelveVia.Migrate.Migration.Microsoft.Constants;
using File = System.IO.File;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft;

/// <summary>
/// Logging shared by the Graph stream services.
/// </summary>
public static class StreamServiceHelper
{
    private static readonly Logger logger = LogManager.GetLogger(nameof(StreamServiceHelper));

    /// <summary>
    /// Traces one step of a document's download on the caller's logger.
    /// </summary>
    public static void LogStreamFlow(Logger log, string documentId, string step)
    {
        (log ?? logger).Trace("{0}: document {1}", step, documentId);
    }
}
