/*
 * Keeps one instance identifier in a static field and loads it on demand. Off Windows it comes
 * from the MELVEVIA_INSTANCE_ID environment variable; on Windows it comes from an InstanceId value
 * under a fixed key in the 32-bit view of HKEY_LOCAL_MACHINE. GetInstanceId queries those sources
 * only while the cached value is null or empty, so the first non-empty value found is reused for
 * the rest of the process. WriteInstanceId first asks GetInstanceId, and stores a new id in the
 * field and the registry key only when none is known yet. Failures are traced through the logger
 * rather than thrown.
 */
using NLog;
using System;

namespace MelveVia.Migrate.Common
{
    public static class InstanceHelper
    {
        private static Logger _logger = null;
        private static string _instanceId = null;
        private static Logger Logger
        {
            get
            {
                // The logger is created on first use and reused afterwards.
                return _logger ?? (_logger = LogManager.GetLogger(nameof(InstanceHelper)));
            }
        }

        public static void WriteInstanceId(string instanceId)
        {
            // GetInstanceId also reads the registry or environment, so an id left there by an
            // earlier process blocks this write as well as one set in this process.
            if (MelveVia.Migrate.Common.InstanceHelper.GetInstanceId() != null)
                return;

            try
            {
                MelveVia.Migrate.Common.InstanceHelper._instanceId = instanceId;
            }
            catch (Exception ex)
            {
                MelveVia.Migrate.Common.InstanceHelper.Logger.Trace(ex, "Failed to Write InstanceId to Environment Variable");
            }

            try
            {
                // Registry32 makes a 64-bit process use the same redirected key a 32-bit one
                // would, matching the read in GetInstanceId. CreateSubKey opens the key if it
                // already exists. An error such as lacking rights to HKEY_LOCAL_MACHINE lands in
                // the catch below.
                using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                using (var registryKey = baseKey.CreateSubKey(@"Software\Classes\CLSID\{3d5757c6-6550-4bc1-a94a-f06ec001d490}"))
                    registryKey?.SetValue("InstanceId", instanceId);
            }
            catch (Exception ex)
            {
                MelveVia.Migrate.Common.InstanceHelper.Logger.Trace(ex, "Failed to write InstanceId to Registry");
            }
        }

        public static string GetInstanceId()
        {
            try
            {
                // Off Windows, the installer's registry value is the MELVEVIA_INSTANCE_ID environment variable.
                if (string.IsNullOrEmpty(MelveVia.Migrate.Common.InstanceHelper._instanceId) && !OperatingSystem.IsWindows())
                    MelveVia.Migrate.Common.InstanceHelper._instanceId = Environment.GetEnvironmentVariable("MELVEVIA_INSTANCE_ID");
                else if (string.IsNullOrEmpty(MelveVia.Migrate.Common.InstanceHelper._instanceId))
                {
                    using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                    using (var registryKey = baseKey.OpenSubKey(@"Software\Classes\CLSID\{3d5757c6-6550-4bc1-a94a-f06ec001d490}", false))
                    {
                        // A missing key or value leaves the cache null, so the next call looks
                        // again. A value that is not a string makes the cast throw into the catch.
                        if (registryKey != null)
                            MelveVia.Migrate.Common.InstanceHelper._instanceId = (string)registryKey.GetValue("InstanceId");
                    }
                }
            }
            catch (Exception ex)
            {
                MelveVia.Migrate.Common.InstanceHelper.Logger.Trace(ex, "Failed to get InstanceId");
            }
            // May be null when no source held an id.
            return MelveVia.Migrate.Common.InstanceHelper._instanceId;
        }
    }
}
