using System;
using System.Runtime.ExceptionServices;

namespace MelveVia.Migrate.Common.Exceptions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Throws the exception again with its original stack trace kept.
        /// </summary>
        public static void Rethrow(this Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }
}
