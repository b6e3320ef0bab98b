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
/// Static holder with only a logger; it defines no members.
/// </summary>
public static class StreamServiceHelper
{
    private static readonly Logger logger = LogManager.GetLogger(nameof(StreamServiceHelper));
}
