/*
 * Raised by DIProvider.ResolveType when no usable registration exists or Init has not run; its
 * message constructors format text with ExceptionMessageBuilder.BuildImportException, as
 * CoreImportException does.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Common.DI
{
    [Serializable]
    public class UnknownDiTypeException : Exception
    {
        public UnknownDiTypeException()
        {
        }
        

        public UnknownDiTypeException(string message) : base(ExceptionMessageBuilder.BuildImportException(message))
        {
        }

       
        public UnknownDiTypeException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
        {
        }

       
    }
}
