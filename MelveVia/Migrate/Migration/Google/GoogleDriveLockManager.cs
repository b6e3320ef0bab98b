/*
 * Obtains a cross-client lock for a migrated document by having a chosen service user create a
 * lock item on Drive, retrying until that succeeds or the retry budget runs out. When
 * DoRequireLocks is false, GetPlatformLock returns a DriveGlobalLock with no service and no lock
 * id. Otherwise GetDistributedLockDocument picks the service user, and alternates from a sorted
 * address list are tried while that user lacks Drive. The remaining helpers list lock files by
 * title and judge them by id, description and age.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google;

public partial class GoogleDriveLockManager : GlobalLockManager
{
    private readonly GoogleServiceFactory _googleServiceFactory;
    private readonly string _userId;
    private readonly bool _supportsTeamDrives;
    private readonly Configuration _configuration;
    private readonly IUserDriveChecker _userDriveChecker;
    private static readonly NLog.Logger logger = LogManager.GetLogger("GoogleDriveLockManager");

    /// <summary>
    /// The address set sorted case-insensitively, so the hash-based pick indexes the same order
    /// whatever the set's enumeration order; UpdateAddresses replaces both fields together.
    /// </summary>
    private List<string> _orderedAddresses;
    private HashSet<string> _userAddressMap;

    public GoogleDriveLockManager(Configuration configuration, GoogleServiceFactory serviceFactory, HashSet<string> userAddressMap, string userId, bool supportsTeamDrives, IUserDriveChecker userDriveChecker)
    {
        _userId = userId;
        _configuration = configuration;
        _googleServiceFactory = serviceFactory;
        _supportsTeamDrives = supportsTeamDrives;
        _userDriveChecker = userDriveChecker;
        UpdateAddresses(userAddressMap);
    }

    public void UpdateAddresses(HashSet<string> userAddressMap)
    {
        _userAddressMap = userAddressMap;
        _orderedAddresses = new List<string>(userAddressMap);
        _orderedAddresses.Sort(StringComparer.OrdinalIgnoreCase);
    }

    public override GlobalLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, Mutex mutex, DateTime start, bool forceDistributedLock = false)
    {

        if (!forceDistributedLock && !DoRequireLocks())
        {
            return new DriveGlobalLock(_configuration, null, null, lockTitle, mutex);
        }

        try
        {
            document = GetDistributedLockDocument(document, userEmail);
            string serviceUser = document.OwnerEmail;
            int retry = 0;
            string lockId = null;
            DriveService service;
            int tryCount = 0;
            // Each failed check moves one slot further along the sorted list; once every address
            // has been tried the alternate lookup throws, and the catch below rethrows it
            // unwrapped.
            while (!_userDriveChecker.ValidateUserHasDriveEnabled(serviceUser))
            {
                logger.Trace("LOCK: Could not obtain lock for: {DocumentOriginalLocation} as: {ServiceUser}, attempting to find an alternative.", document.OriginalLocation, serviceUser);
                serviceUser = GetDistributedLockAlternateAddress(document, tryCount++);
            }

            logger.Trace("LOCK: Obtaining lock for: {DocumentOriginalLocation} as: {ServiceUser}", document.OriginalLocation, serviceUser);
            service = _googleServiceFactory.Drive(serviceUser, false);

            while ((lockId = CreateLockItem(service, document, userEmail, lockTitle)) == null)
            {
                // Waits 500 ms plus a random number of 100 ms steps so competing clients do not
                // retry in step.
                System.Threading.Thread.CurrentThread.Join(500 + SafeRandom.Next(1, 21) * 100);
                // The wait comes before this check and retry is compared before it increments:
                // with GMailLockRetryCount 3, CreateLockItem runs five times and the exception
                // reports 5 retries.
                if (retry++ > _configuration.GMailLockRetryCount)
                {
                    throw new GoogleImporterException($"Unable to obtain lock for user '{serviceUser}' after '{retry}' retries. Aborting.");
                }
                logger.Trace($"LOCK: attempting lock number {retry} for: {document.OriginalLocation}, after: {(DateTime.Now - start).TotalMilliseconds} ms");
            }
            logger.Trace($"LOCK: lock for: {document.OriginalLocation} obtained in {(DateTime.Now - start).TotalMilliseconds} ms");

            return new DriveGlobalLock(_configuration, service, lockId, lockTitle, mutex);
        }
        catch (GoogleImporterException) // to avoid double inner exception creation
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is logged and wrapped once with the document location.
            logger.Error(ex, "Error obtaining distributed lock for {DocumentOriginalLocation}. Unable to proceed.", document.OriginalLocation);
            throw new GoogleImporterException("Error obtaining distributed lock for " + document.OriginalLocation, ex);
        }

    }

    /// <summary>
    /// Distributed locks are needed only for a G Suite to G Suite migration without team drive
    /// support.
    /// </summary>
    private bool DoRequireLocks()
    {
        if (_configuration.MigrationPlatform == MigrationPlatformExport.Gsuite &&
            _configuration.MigrationPlatformImport == MigrationPlatformImport.Gsuite &&
            !_supportsTeamDrives)
        {
            return true;
        }
        //other platforms depend on service to provide locks
        return false;
    }

    /// <summary>
    /// Maps the original location to a fixed slot of the sorted list, then moves tryCount slots
    /// further, wrapping once past the end. With 4 addresses the shard is 536870911; a hash of
    /// 1200000000 gives slot 2, and tryCount 3 gives 5, wrapped to 1. An empty list throws on the
    /// first check, before the division.
    /// </summary>
    private string GetDistributedLockAlternateAddress(InternalDocument document, int tryCount)
    {
        if (tryCount >= _orderedAddresses.Count)
        {
            var message = $"LOCK: All alternative service user options ({_orderedAddresses.Count}) have been attempted for: {document.OriginalLocation}. Unable to obtain a lock.";
            logger.Warn(message);
            throw new GoogleImporterException(message);
        }
        // even out all user and generate different addresses on each client
        // size of each shard
        int shard = (Int32.MaxValue / _orderedAddresses.Count);
        // use original location to always get the same address
        string mapToAddress = document.OriginalLocation;
        int position = Math.Abs(StringUtil.SpookyHash32(mapToAddress)) / shard;
        // increase by try count
        position += tryCount;
        // if result goes over address list, wrap it back 
        if (position > _orderedAddresses.Count - 1)
        {
            // A hash at the top of the range gives slot Count even at tryCount 0, e.g. 2147483645
            // / 536870911 = 4 with 4 addresses, wrapped here to 0.
            position -= _orderedAddresses.Count;
        }
        // and return address
        string result = _orderedAddresses[position];
        logger.Trace("LOCK: attempting lock usage with alternate user: {Address}", result);
        return result;
    }

    /// <summary>
    /// Returns a new document holding only the original location and the chosen lock owner, leaving
    /// the caller's document untouched. The owner has its domain rewritten outward; own documents
    /// use the target user, while unknown owners and documents with no owner get the hashed address
    /// at tryCount 0.
    /// </summary>
    private InternalDocument GetDistributedLockDocument(InternalDocument document, string targetUserAddress)
    {
        string replacedDocOwner = null;
        if (!string.IsNullOrEmpty(document.OwnerEmail))
        {
            replacedDocOwner = document.OwnerEmail;
            DomainReplacer.ReplaceDomainAddreses(ref replacedDocOwner, DomainReplacementType.DomainOut, _configuration, null);
            if (document.IsOwnDocument)
            {
                replacedDocOwner = targetUserAddress;
            }
            else if (!_userAddressMap.Contains(replacedDocOwner))
            {
                replacedDocOwner = GetDistributedLockAlternateAddress(document, 0);
            }
        }
        else
        {
            replacedDocOwner = GetDistributedLockAlternateAddress(document, 0);
        }

        var doc = new InternalDocument(_configuration, _userId, null)
        {
            OriginalLocation = document.OriginalLocation,
            OwnerEmail = replacedDocOwner
        };
        return doc;
    }

    /// <summary>
    /// A lock file that is neither the new one nor tagged with this document counts only once
    /// stale: its modified time plus 180000 ms (3 minutes) must be before now, and a missing
    /// modified time makes it invalid.
    /// </summary>
    private bool IsValidLock(File newFile, File lockFile, string document)
    {
        if (lockFile.Id != newFile.Id && !lockFile.Description.Equals(document))
        {
            var mod = lockFile.ModifiedDateDateTimeOffset?.UtcDateTime.AddMilliseconds(3 * 60 * 1000);
            var now = DateTime.UtcNow;
            return mod != null && mod < now; // <- file is older than 3 minutes
        }
        return true;
    }

    /// <summary>
    /// True only when the listing holds exactly one item, and that item is the given file with the
    /// given description.
    /// </summary>
    private bool SingleResultInOrder(File oldFile, FileList list, string document)
    {
        return list.Items.Count == 1 && list.Items[0].Id == oldFile.Id && list.Items[0].Description.Equals(document);
    }

    /// <summary>
    /// Repeats the title query with no delay until at least one item comes back, so a returned list
    /// is never empty.
    /// </summary>
    private FileList ListDistributedLockInfo(DriveService svc, string s)
    {
        FileList result;
        int count;
        do
        {
            result = InternalListDistributedLockInfo(svc, s);
            count = result.Items.Count;
        }
        while (count == 0);
        return result;
    }

    private FileList InternalListDistributedLockInfo(DriveService svc, string s)
    {
        var request = svc.Files.List();
        // Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        // not doubled again; O'Neil becomes 'O\'Neil'.
        request.Q = $"title = '{s?.Replace("\\", "\\\\").Replace("'", "\\'")}'";
        // Requests only the four fields that IsValidLock and SingleResultInOrder read.
        request.Fields = "items(modifiedDate,id,title,description)";
        return request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "ListLockItems");
    }
}
