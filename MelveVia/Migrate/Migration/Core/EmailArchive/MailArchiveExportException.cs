/*
 * Wraps archive export failures and formats the message with ExceptionMessageBuilder before it
 * reaches the base exception.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Core.EmailArchive;

/// <summary>
///     Mail Archive Export Exception
/// </summary>
[Serializable]
public class MailArchiveExportException : Exception
{
    /// <summary>
    /// Keeps the default Exception message, because no builder call is made here.
    /// </summary>
    public MailArchiveExportException()
    {
    }

    public MailArchiveExportException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public MailArchiveExportException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
