/*
 * Pages through one user's Exchange calendar folders and stores a summary of each appointment in a
 * SQLite-backed dictionary. The constructor keeps only folders of the calendar class. Find queries
 * each folder in pages with the configured appointment date restriction, converts each returned
 * item, and adds the ones that qualify under a running numeric key. A failed page is logged and
 * tracked against the user, which ends that folder, and the scan moves on to the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Calendar;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Calendar;

public class ExchangeCalendarDiscoveryService : IExchangeCalendarDiscoveryService
{
    private static readonly Logger Log =
        LogManager.GetLogger(typeof(ExchangeCalendarDiscoveryService).FullName);

    private readonly ItemToScan _user;
    private readonly Configuration _configuration;
    private readonly IAuthenticatedService _service;
    private readonly IList<ExchangeScanFolder> _folders;
    private readonly IUserErrorTracker _errorTracker;

    public ExchangeCalendarDiscoveryService(ItemToScan user, Configuration configuration,
        IAuthenticatedService service, IList<ExchangeScanFolder> folders, IUserErrorTracker errorTracker)
    {
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _service = service ?? throw new ArgumentNullException(nameof(service));
        // A null folder list throws, while a list with no calendar folders is accepted and makes
        // Find return an empty dictionary.
        _folders = folders?
            .Where(v => v.Class == ExchangeFolderClass.Calendar)
            .ToList() ?? throw new ArgumentNullException(nameof(folders));
        _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
    }

    public IGenericSqliteBackedDictionary<CalendarScanItem> Find()
    {
        return Find(CancellationToken.None);
    }

    public IGenericSqliteBackedDictionary<CalendarScanItem> Find(CancellationToken cancellationToken)
    {
        const int maxEntriesReturned = 200;
        const int dictionaryChunkSize = 1000;
        // The dictionary is named after the user's ItemKey and stored in chunks of 1000 entries.
        var dictionary =
            EnvironmentScanUtils.BuildBackedDictionary<CalendarScanItem>(_configuration, _user.ItemKey.ToString(),
                null, dictionaryChunkSize);
        if (!_folders.Any())
        {
            Log.Debug(@"No folders to process. user={0}", _user);
            return dictionary;
        }

        // The index is shared across folders, so keys stay unique: three items from the first
        // folder get "0" to "2", and the next folder continues at "3".
        var index = 0;
        foreach (var folder in _folders)
        {
            var foundAllItems = false;
            // Each folder gets a fresh page view, so paging restarts at the default offset.
            var indexedPageView = new IndexedPageView { MaxEntriesReturned = maxEntriesReturned };
            while (!foundAllItems)
            {
                FindItemResponse findItemResponse;
                try
                {
                    Log.Debug(@"Querying ms-exchange server=. returning={0} for folder={1}",
                        indexedPageView.MaxEntriesReturned, folder.Name);
                    var folderId = new FolderId(folder.Id);
                    findItemResponse = _service.FindItem(folderId, ItemPropertyPathCatalog.GetAppointmentSummaryPaths(),
                        _configuration.ToCalendarRestriction(), indexedPageView);
                    Log.Debug(@"ms-exchange server=. returned={0} for folder={1} at offset {2}",
                        findItemResponse.Items.Count, folder.Name, indexedPageView.Offset);
                }
                catch (Exception ex)
                {
                    var msg =
                        $@"Could not obtain mailbox items from {folder} at offset {indexedPageView.Offset}. (See inner exception)";
                    Log.Error(ex, msg);
                    _errorTracker.TrackError(_user, msg, false);
                    // Leaves only the paging loop for this folder; items already added from
                    // earlier pages stay, and the next folder is still scanned.
                    break;
                }


                for (var i = 0; i < findItemResponse.Items.Count; i++)
                {
                    var v = findItemResponse.Items[i];
                    var email = BuildCalendarScanItemFromEmailItem(v, folder);
                    // Skipped items do not consume an index, so keys have no gaps.
                    if (email != null)
                    {
                        dictionary.Add(index.ToString(), email);
                        index++;
                    }
                }

                // With 450 matching items, pages hold 200, 200 and 50, and the loop stops once the
                // response flags the last item in range. An empty page also stops it, so the loop
                // cannot spin if that flag never comes.
                foundAllItems = findItemResponse.IncludesLastItemInRange || findItemResponse.Items.Count == 0;
                // The next request starts at the offset the server returned, not at a locally
                // computed one.
                indexedPageView.Offset = findItemResponse.IndexedPagingOffset;
            }
        }

        return dictionary;
    }

    private CalendarScanItem BuildCalendarScanItemFromEmailItem(Item v, ExchangeScanFolder folder)
    {
        // The exact match is case-sensitive, but the subclass prefix is not.
        // "IPM.Appointment.Custom" passes, "ipm.appointment" with no suffix is skipped, and
        // "IPM.Note" is skipped with this warning.
        if (!v.ItemClass.Equals("IPM.Appointment") &&
            !v.ItemClass.StartsWith("IPM.Appointment.", StringComparison.InvariantCultureIgnoreCase))
        {
            Log.Warn(@"Skipping Appointment item with Subject: '{0}' because its item-class=={1}",
                v.Subject ?? @"with no Subject", v.ItemClass);
            return null;
        }

        // An item that passes the class check but is not an Appointment object is dropped without
        // a warning.
        var appItem = v as Appointment;
        if (appItem == null)
        {
            return null;
        }

        // IsHistoric compares the end time with the local clock at scan time, so the same
        // appointment can change value between scans.
        return new CalendarScanItem
        {
            StartTime = appItem.StartTime,
            EndTime = appItem.EndTime,
            IsHistoric = appItem.EndTime < DateTime.Now,
            IsOccurrence = appItem.InstanceType == InstanceType.Occurrence,
            IsRecurring = appItem.IsRecurring,
            IsMeeting = appItem.IsMeeting,
            IsPrivate = appItem.Sensitivity == Independentsoft.Exchange.Sensitivity.Private
        };
    }
}
