/*
 * Declares a pointer-sized callback delegate and an off/on daylight saving enum.
 */
using Microsoft.Win32.SafeHandles;

namespace MelveVia.Migrate.Migration.Core.Windows
{
    public delegate nint HookProc(int nCode, nint wParam, nint lParam);

    public enum DaylightSavingTime
    {
        Off = 0,
        On = 1,
    }
}
