using NLog;
using NLog.Targets;
using ObbeNo.ResultsProvider;

namespace ObbeNo.MigrationService.Common;

/// <summary>
/// The NLog target "MigrationTraceTarget" of the migration service's logging settings: each event
/// goes to a trace file in the Trace folder of the service's logs, one file a migration item (the
/// "migrationLog" scope property that the process controller sets while it handles an item) and
/// one for the rest of the service. The log download of the service's traces reads them there.
/// </summary>
[Target("MigrationTraceTarget")]
public sealed class MigrationTraceTarget : TargetWithLayout
{
    private const string ScopeProperty = "migrationLog";

    private readonly object _gate = new();

    /// <summary>
    /// The folder of the trace files; the Trace folder of the service's logs unless set.
    /// </summary>
    public string Folder { get; set; }

    protected override void Write(LogEventInfo logEvent)
    {
        var folder = string.IsNullOrEmpty(Folder) ? Path.Combine(LogProvider.GetServiceLogFolder(), "Trace") : Folder;
        var name = ScopeContext.TryGetProperty(ScopeProperty, out var value) && value != null ? value.ToString() : "service";
        var file = Path.Combine(folder, string.Concat(name.Split(Path.GetInvalidFileNameChars())) + ".log");
        var line = RenderLogEvent(Layout, logEvent) + Environment.NewLine;
        lock (_gate)
        {
            Directory.CreateDirectory(folder);
            File.AppendAllText(file, line);
        }
    }
}
