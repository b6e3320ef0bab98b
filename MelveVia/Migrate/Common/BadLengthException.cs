/*
 * Exception type with a single constructor that takes the message text.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class BadLengthException : Exception
    {
        public BadLengthException(string msg) : base(msg) { }
    }
}
