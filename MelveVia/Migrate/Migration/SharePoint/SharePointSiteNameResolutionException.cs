/*
 * An exception type whose message constructors pass the text through
 * ExceptionMessageBuilder.BuildImportException before the base exception stores it. The
 * parameterless constructor keeps the default message, and the protected one rebuilds the
 * exception from serialized data.
 */
namespace MelveVia.Migrate.Migration.SharePoint
{
    using System;
    using MelveVia.Migrate.Common.Exceptions;

    using System.Runtime.Serialization;

    [Serializable]
    public class SharePointSiteNameResolutionException : Exception
    {
        public SharePointSiteNameResolutionException()
        {
        }

        public SharePointSiteNameResolutionException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        {
        }

        public SharePointSiteNameResolutionException(string message, Exception inner)
            : base(ExceptionMessageBuilder.BuildImportException(message), inner)
        {
        }

        protected SharePointSiteNameResolutionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
