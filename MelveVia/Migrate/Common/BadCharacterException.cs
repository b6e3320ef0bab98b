/*
 * Exception type that carries only a message, which it passes to the base Exception.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class BadCharacterException : Exception
    {
        public BadCharacterException(string msg) : base(msg) { }
    }
}
