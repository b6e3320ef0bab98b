/*
 * Exception for failures while importing Sites content; any message given first passes through
 * ExceptionMessageBuilder.BuildImportException, while the parameterless form sets no message.
 */
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Google
{
using System;

  [Serializable]
  public class SitesImporterException : Exception
  {
      public SitesImporterException()
      {
      }

      public SitesImporterException(string message)
          : base(ExceptionMessageBuilder.BuildImportException(message))
      { }

      public SitesImporterException(string message, Exception innerException)
          : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
      {
      }
   }
}
