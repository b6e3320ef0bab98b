/*
 * Exception for failures while exporting Sites content; any message given first passes through
 * ExceptionMessageBuilder.BuildExportException, while the parameterless form sets no message.
 */
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Google
{
using System;

  [Serializable]
  public class SitesExporterException : Exception
  {
      public SitesExporterException()
      {
      }

      public SitesExporterException(string message)
          : base(ExceptionMessageBuilder.BuildExportException(message))
      { }

      public SitesExporterException(string message, Exception innerException)
          : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
      {
      }
   }
}
