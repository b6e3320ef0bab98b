using System;

namespace MelveVia.Migrate.Migration.FileSystem;

/// <summary>
/// FileSystemExporterException class
/// </summary>
public class FileSystemExporterException : Exception
{
    /// <summary>
    /// base class
    /// </summary>
    public FileSystemExporterException()
    {
    }
    /// <summary>
    /// base class
    /// </summary>
    /// <param name="message"></param>
    public FileSystemExporterException(string message
    )
        //make the message a little bit more informative by including information about the class
        : base(Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message))
    {
    }
    /// <summary>
    /// base class
    /// </summary>
    /// <param name="message"></param>
    /// <param name="innerException"></param>
    public FileSystemExporterException(string message, Exception innerException
    )
        //make the message a little bit more informative by including information about the class
        : base(Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
