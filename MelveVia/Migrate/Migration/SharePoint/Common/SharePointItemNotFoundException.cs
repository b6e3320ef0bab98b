/*
 * An exception type that adds no fields of its own, so its message and optional inner exception
 * are stored and serialized entirely by the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    [Serializable]
    public class SharePointItemNotFoundException : Exception
    {
        public SharePointItemNotFoundException()
        {
        }

        public SharePointItemNotFoundException(string message) : base(message)
        {
        }

        public SharePointItemNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization; the base constructor restores all state
        /// because this class declares none.
        /// </summary>
        protected SharePointItemNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
