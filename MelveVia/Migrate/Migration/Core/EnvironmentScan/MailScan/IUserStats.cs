/*
 * Per-user scan statistics: a Guid key, the user, and a thread-safe bag of errors.
 */
using System;
using System.Collections.Concurrent;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan
{
    public interface IUserStats
    {
        Guid ItemKey { get; }
        string User { get; }
        ConcurrentBag<string> Errors { get; }
    }
}
