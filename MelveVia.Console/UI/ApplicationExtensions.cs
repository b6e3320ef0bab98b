using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MelveVia.Migrate.Common.UI
{
    /// <summary>
    /// Brings the window of the copy of this program that already runs to the front (the second
    /// copy calls it before it exits).
    /// </summary>
    public static class ApplicationExtensions
    {
        public static void ShowThis()
        {
            var current = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id && process.MainWindowHandle != IntPtr.Zero)
                {
                    try
                    {
                        SetForegroundWindow(process.MainWindowHandle);
                    }
                    catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                    {
                        // No user32 (Mono on Linux): the other copy's window stays where it is.
                    }

                    return;
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);
    }
}
