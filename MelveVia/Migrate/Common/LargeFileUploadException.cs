/*
 * A distinct exception type that, besides the usual message and inner-exception constructors,
 * keeps the serialization constructor so the runtime can rebuild it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class LargeFileUploadException : Exception
    {
        public LargeFileUploadException()
        {
        }

        public LargeFileUploadException(string message) : base(message)
        {
        }

        public LargeFileUploadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by runtime serialization to restore the state stored by the base Exception.
        /// </summary>
        protected LargeFileUploadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
