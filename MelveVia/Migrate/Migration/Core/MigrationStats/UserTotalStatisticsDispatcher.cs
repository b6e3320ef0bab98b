/*
 * Sends a list of per-user migration totals to the portal in one payload through the injected data
 * dispatcher. The payload takes its domain name and license key from the configuration's import
 * domain and license key. Sends are serialized through a static lock shared by every instance, and
 * a call that cannot take the lock at once skips sending. Failures are logged and never rethrown
 * to the caller.
 */
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Migration.Core.MigrationStats.Interfaces;
using System;
using System.Collections.Generic;
using NLog;

namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class UserTotalStatisticsDispatcher : IUserTotalStatisticsDispatcher
{
    private readonly IDataDispatcher _dataDispatcher;
    
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public UserTotalStatisticsDispatcher(IDataDispatcher dataDispatcher)
    {
        // A null dispatcher fails at construction, so later sends never need to check it.
        _dataDispatcher = dataDispatcher ?? throw new ArgumentNullException(nameof(dataDispatcher));
    }
    
    public string DomainName { get; set; }
    public string LicenseKey { get; set; }
    
    private static readonly object Lock = new();

    public void SendUserTotalStatistics(Configuration configuration, List<UserTotalStatistics> userStatistics)
    {
        Argument.IsNull(configuration, nameof(configuration));
        Argument.IsNull(userStatistics, nameof(userStatistics));
        
        // Without a license key or import domain there is nothing to address the payload to, so
        // the call only logs a warning and returns.
        if (string.IsNullOrEmpty(configuration.LicenseKey) || string.IsNullOrEmpty(configuration.ImportDomain))
        {
            Logger.Warn(
                "The configuraton did not have license key or import domain to send user total statistics, skipping");
            
            return;
        }

        // TryEnter does not wait: if another send on any instance is still running, this call
        // returns at once and its statistics are not sent or queued.
        if (!System.Threading.Monitor.TryEnter(Lock)) return;

        try
        {
            var statistics = new UserTotalStatisticsForPortal
            {
                DomainName = configuration.ImportDomain,
                LicenseKey = configuration.LicenseKey,
                Items = userStatistics
            };
            
            Logger.Trace("Sending user totals to portal");
            // A false result from Send is not logged or retried; only success produces a trace
            // message.
            if (_dataDispatcher.Send(statistics, Constants.Urls.Portal.USER_TOTAL_STATISTICS_URL, false))                
            {
                Logger.Trace("Sent user migration totals to portal");
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Send user total stats to portal");
        }
        finally
        {
            // Exit runs only after TryEnter succeeded, so the lock is released whether the send
            // succeeds or throws.
            System.Threading.Monitor.Exit(Lock);
        }
    }
}
