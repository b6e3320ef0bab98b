/*
 * Exception for backup and restore failures, offering the three usual constructors passed straight
 * to Exception.
 */
using System;

namespace MelveVia.Migrate.Migration.Backup.Exceptions;

[Serializable]
public class BackupRestoreException : Exception
{
    public BackupRestoreException() { }
    public BackupRestoreException(string message) : base(message) { }
    public BackupRestoreException(string message, Exception innerException) : base(message, innerException) { }
}
