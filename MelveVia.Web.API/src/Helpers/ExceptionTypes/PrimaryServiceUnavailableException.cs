/*
 * Signals that the primary service cannot be reached; GlobalExceptionHandler answers it with a 503
 * status and no problem type URL.
 */
using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    public class PrimaryServiceUnavailableException : Exception
    {
        public PrimaryServiceUnavailableException() { }
        public PrimaryServiceUnavailableException(string message) : base(message) { }
        public PrimaryServiceUnavailableException(string message, Exception innerException) : base(message, innerException) { }
    }
}
