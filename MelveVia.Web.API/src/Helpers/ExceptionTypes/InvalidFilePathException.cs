/*
 * Declares an exception type with three constructors: no arguments, a message, or a message with
 * the inner exception that caused it.
 */
using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// GlobalExceptionHandler maps this exception to a 400.
    /// </summary>
    public class InvalidFilePathException : Exception
    {
        public InvalidFilePathException() { }
        public InvalidFilePathException(string message) : base(message) { }
        public InvalidFilePathException(string message, Exception innerException) : base(message, innerException) { }
    }
}
