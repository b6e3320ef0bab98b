/*
 * Exception type for SharePoint migration failures that can carry an error code alongside its
 * message. Only the constructor taking a code and a message sets ErrorCode; every other
 * constructor leaves it null.
 */
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// SharePoint migration exception.
    /// </summary>
    [Serializable]
    public class SharePointMigrationException : Exception
    {
        public SharePointMigrationException() : base()
        {
        }

        public SharePointMigrationException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message is built with string.Format, for example format "Site {0} failed" with
        /// argument "A" gives "Site A failed"; a placeholder index with no matching argument makes
        /// string.Format throw a FormatException instead.
        /// </summary>
        public SharePointMigrationException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        public SharePointMigrationException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Joins code and message with " - ", for example code "404" and message "Not found" give
        /// "404 - Not found", and also stores the code for ErrorCode.
        /// </summary>
        public SharePointMigrationException(string code, string message) : base(code + " - " + message)
        {
            this.SetErrorCode(code);
        }

        /// <summary>
        /// Formats the message first, then passes it on with the inner exception, so the original
        /// failure stays reachable through InnerException.
        /// </summary>
        public SharePointMigrationException(string format, System.Exception innerException, params object[] args) : base(string.Format(format, args), innerException)
        {
        }

        protected SharePointMigrationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Set only by SetErrorCode, which only the code-and-message constructor calls.
        /// </summary>
        private string errorCode;

        public string ErrorCode
        {
            get
            {
                return this.errorCode;
            }
        }

        private void SetErrorCode(string errorCode)
        {
            this.errorCode = errorCode;
        }


    }
}
