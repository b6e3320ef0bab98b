/*
 * Frees process memory on demand with a full garbage collection that compacts the large object
 * heap once, optionally followed on Windows by a working-set trim. FlushMemoryLow flushes only
 * when private bytes exceed FileSize.BYTES_256MB. The check method flushes when the free system
 * megabytes read from a performance counter fall below a configured floor. Every path that flushes
 * ends in FlushMemory(bool, Logger).
 */
using NLog;
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;

namespace MelveVia.Migrate.Migration.Core
{
    public class MemoryUtils
    {
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        /// <summary>
        /// FlushMemory calls this IntPtr-sized declaration rather than the int one above.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern bool SetProcessWorkingSetSizeNative(IntPtr proc, IntPtr min, IntPtr max);

        public static void FlushMemoryLow()
        {
            FlushMemoryLow(null);
        }

        public static void FlushMemoryLow(Logger logger)
        {
            if (Process.GetCurrentProcess().PrivateMemorySize64 > FileSize.BYTES_256MB)
            {
                FlushMemory(true, logger);
            }
        }

        public static void FlushMemory()
        {
            FlushMemory(true, null);
        }

        public static void FlushMemory(bool setWorkingSet)
        {
            FlushMemory(setWorkingSet, null);
        }

        public static void FlushMemory(bool setWorkingSet, Logger logger)
        {
            Process process = Process.GetCurrentProcess();

            // The CompactOnce setting applies to the next blocking full collection and then
            // resets, so it must be set before GC.Collect.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (setWorkingSet && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both the minimum and the maximum asks Windows to trim as many
                // pages as it can from the working set.
                SetProcessWorkingSetSizeNative(process.Handle, new IntPtr(-1), new IntPtr(-1));
            }

            if (logger != null)
            {
                logger.Trace("GC Collect for {process}, MEMORY USAGE={memory}", process.ProcessName, process.PrivateMemorySize64);
            }
        }

        /// <summary>
        /// With the memory usage check on, makes room before an item is processed: when less than
        /// the configured minimum of megabytes is free, the memory is flushed once, and a warning
        /// is logged if it is still below the minimum. Memory that cannot be read (-1) passes.
        /// </summary>
        public static void CheckMemoryAvailableToPerformOperation(Configuration configuration, ILogger logger, string itemId)
        {
            if (!configuration.MemoryUsageCheck)
            {
                return;
            }

            var available = GetAvailableMemory();
            // A negative reading means the counter could not be read, and it is treated as enough
            // memory, so no flush happens without data.
            if (available < 0 || available >= configuration.MemoryUsageMinimumAvailableMemoryInMBytes)
            {
                return;
            }

            // The cast yields null for an ILogger that is not an NLog Logger, and the flush then
            // runs without its trace line.
            FlushMemory(true, logger as Logger);
            available = GetAvailableMemory();
            if (available >= 0 && available < configuration.MemoryUsageMinimumAvailableMemoryInMBytes)
            {
                logger?.Warn("Only {0} MB of memory available (minimum {1} MB) before item {2}", available,
                    configuration.MemoryUsageMinimumAvailableMemoryInMBytes, itemId);
            }
        }

        public static float GetAvailableMemory()
        {
            // The method returns -1 when the counter cannot be created or read, because the empty
            // catch swallows every exception.
            float availableMem = -1;
            try
            {
                using PerformanceCounter memoryCounter = new PerformanceCounter("Memory", "Available MBytes");
                availableMem = memoryCounter.NextValue();
            }
            catch { }
            return availableMem;
        }
    }
}
