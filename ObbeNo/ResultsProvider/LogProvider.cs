using System.IO.Compression;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;

namespace ObbeNo.ResultsProvider;

/// <summary>
/// The log files asked for, as one zip archive: the service's logs (the Logs folder of the
/// application folder under the common application data), and a migration's logs (the Logs
/// folder of its project folder), or only one user's files of those. A missing folder adds
/// nothing.
/// </summary>
public class LogProvider : ILogProvider
{
    private readonly IReadOnlyList<string> _folders;
    private readonly string _filePattern;

    public LogProvider(IReadOnlyList<string> folders, string filePattern)
    {
        _folders = folders ?? throw new ArgumentNullException(nameof(folders));
        _filePattern = string.IsNullOrEmpty(filePattern) ? "*" : filePattern;
    }

    public static string GetServiceLogFolder() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VersionHelper.GetCloudMigratorAppFolder(), "Logs");

    public static IReadOnlyList<string> GetFolders(IStorageLocationManager locationManager, LogType type, string applicationName, Guid customerId, string configurationId)
    {
        var folders = new List<string>();
        if (type.HasFlag(LogType.Service) || type.HasFlag(LogType.ServiceTrace))
        {
            folders.Add(GetServiceLogFolder());
        }

        var migration = string.IsNullOrEmpty(applicationName) ? configurationId : applicationName;
        if (type.HasFlag(LogType.UserTrace) && !string.IsNullOrEmpty(migration))
        {
            folders.Add(Path.Combine(locationManager.GetProjectRootFolder(customerId, migration), "Logs"));
        }

        return folders;
    }

    /// <summary>
    /// A user's files carry the user's name, and in parallel mode the content type's.
    /// </summary>
    public static string GetUserFilePattern(string exportUserName, bool parallelMigrationMode, ParallelMigrationType parallelMigrationType)
    {
        if (string.IsNullOrEmpty(exportUserName))
        {
            return null;
        }

        var user = StringUtil.SanitiseUserId(exportUserName);
        return parallelMigrationMode ? $"*{user}*{parallelMigrationType}*" : $"*{user}*";
    }

    public async Task<Stream> Generate()
    {
        var archive = new MemoryStream();
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
        {
            foreach (var folder in _folders.Where(Directory.Exists))
            {
                var folderName = new DirectoryInfo(folder).Parent?.Name ?? "Logs";
                foreach (var file in Directory.EnumerateFiles(folder, _filePattern, SearchOption.AllDirectories))
                {
                    var entry = zip.CreateEntry(Path.Combine(folderName, Path.GetRelativePath(folder, file)).Replace('\\', '/'));
                    // A log that is being written is read while its writer keeps it open.
                    await using var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    await using var target = entry.Open();
                    await source.CopyToAsync(target);
                }
            }
        }

        archive.Position = 0;
        return archive;
    }
}
