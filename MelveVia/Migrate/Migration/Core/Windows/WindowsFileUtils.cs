using System;
using System.IO;
using System.Runtime.InteropServices;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Windows;

/// <summary>
/// File helpers that rely on Windows networking.
/// </summary>
public static class WindowsFileUtils
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(WindowsFileUtils));

    private const int RESOURCETYPE_DISK = 1;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class NetResource
    {
        public int Scope;
        public int Type;
        public int DisplayType;
        public int Usage;
        public string LocalName;
        public string RemoteName;
        public string Comment;
        public string Provider;
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

    /// <summary>
    /// A folder on a UNC path (\\server\share\...) can only be seen once its share is connected.
    /// Without impersonation no one else connects it, so when the share's root cannot be seen it
    /// is connected here with the process's own credentials. Local paths are left alone; a failed
    /// connection is logged and the caller's own file checks then report the missing path.
    /// </summary>
    public static void EnsureUncAvailability(string path)
    {
        if (string.IsNullOrEmpty(path) || !path.StartsWith(@"\\", StringComparison.Ordinal))
        {
            return;
        }

        var parts = path.TrimStart('\\').Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2)
        {
            return;
        }

        var root = $@"\\{parts[0]}\{parts[1]}";
        if (Directory.Exists(root))
        {
            return;
        }

        var result = WNetAddConnection2(new NetResource { Type = RESOURCETYPE_DISK, RemoteName = root }, null, null, 0);
        if (result != 0)
        {
            Logger.Warn("Connecting the share {0} failed with error {1}", root, result);
        }
    }
}
