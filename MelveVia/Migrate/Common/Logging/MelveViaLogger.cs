using System.Diagnostics;
using NLog;

namespace MelveVia.Migrate.Common.Logging
{
    /// <summary>
    /// Gives the NLog logger named after the class that asks for it.
    /// </summary>
    public static class MelveViaLogger
    {
        public static Logger GetInstance()
        {
            var caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return LogManager.GetLogger(caller?.FullName ?? nameof(MelveViaLogger));
        }
    }
}
