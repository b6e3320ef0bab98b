/*
 * Exception for import failures whose message-taking constructors pass the text through
 * ExceptionMessageBuilder.BuildImportException before storing it; the parameterless constructor
 * does no formatting.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Common;

[Serializable]
public class CoreImportException : Exception
{
    public CoreImportException()
    {
    }
    

    public CoreImportException(string message) : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

  

   
    public CoreImportException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }

   
}
