using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// An exception that carries a stack trace given by its thrower (for example the inner
    /// exception's trace followed by the caller's), which StackTrace then reports.
    /// </summary>
    [Serializable]
    public class StackTraceException : Exception
    {
        private readonly string _stackTrace;

        public StackTraceException(string message, Exception innerException, string stackTrace)
            : base(message, innerException)
        {
            _stackTrace = stackTrace;
        }

        public override string StackTrace => _stackTrace ?? base.StackTrace;
    }
}
