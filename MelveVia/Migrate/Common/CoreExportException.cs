/*
 * Exception for export failures whose message-taking constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException before storing it; the parameterless constructor
 * does no formatting.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Common;

[Serializable]
public class CoreExportException : Exception
{
    public CoreExportException()
    {
    }
    

    public CoreExportException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

  

   
    public CoreExportException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }

   
}
