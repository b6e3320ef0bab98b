/*
 * A serializable exception type distinct from System.Exception, whose three constructors simply
 * forward message and inner exception to the base.
 */
using System;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    [Serializable()]
    public class ExchangeServerException : System.Exception
    {
        public ExchangeServerException() : base() { }
        public ExchangeServerException(string message) : base(message) { }
        public ExchangeServerException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
