/*
 * Imports a user's locally stored contact groups into Google Contacts through the People service
 * wrapper. It first reads the existing Google groups and reduces each to an identifier: the local
 * id kept in its "GroupId" client data, plus its name and resource name. Each local group row is
 * then compared with these identifiers and is either recorded as already present, queued for
 * creation under a name with an underscore appended, or queued for creation as is. Queued groups
 * are sent ten at a time, and any remainder is sent at the end. Ids that ItemResultsHelper hands
 * back for resending are reloaded from storage and sent again, until none remain or the retry
 * limit throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using Google.Apis.PeopleService.v1.Data;
using Newtonsoft.Json;
using NLog;
using MessageType = MelveVia.Migrate.Migration.Core.MessageType;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.PeopleApi;

/// <summary>
/// Relies on state inherited from BackoffRetryBase: configuration, the retry counter shared by
/// recursive resends, and statusText, which the constructor fills with the user's import name and
/// which serves as the user id for storage lookups and item results.
/// </summary>
internal sealed class ContactGroupImporter : BackoffRetryBase
{
    private static readonly Logger Logger = LogManager.GetLogger("GoogleContactGroupImporter");
    private string _userEmail;
    private IGooglePeopleServiceWrapper _googleService;
    /// <summary>
    /// Maps a local group id to the underscore-suffixed name it got on a name clash, so a group
    /// reloaded for a resend keeps that name instead of going back to the clashing original.
    /// </summary>
    private readonly Dictionary<string, string> _annotatedNames = new Dictionary<string, string>();

    public ContactGroupImporter(Configuration configuration, UserConfiguration user, IGooglePeopleServiceWrapper googleService) : base(configuration)
    {
        statusText = user.ImportName;
        _googleService = googleService;
        _userEmail = GoogleAddressUtil.GetEmail(user, configuration, Direction.Backup);
        
    }
    public void ImportContactGroups(IUserStatistics statistics)
    {
        // Read once before any local row is examined; groups created during this run are never
        // added, so matching only sees what was in Google at the start.
        var groupIdentifiers = GetGroupIdentifiers();
     
        var dbAccess = DbAccessFactory.Create(configuration, typeof(InternalGroup), statusText);
        var googleGroups = new List<GoogleContactGroup>();
        // ProcessGroups sends every full batch of ten itself, so only a remainder of fewer than
        // ten comes back here.
        googleGroups.AddRange(ProcessGroups(statistics, groupIdentifiers, dbAccess));

        if (googleGroups.Count > 0)
        {
            ExecuteGroupChanges(googleGroups, dbAccess, statistics, _userEmail);
            // A thread joining itself can only time out, so this blocks for 15 seconds after the
            // final batch.
            Thread.CurrentThread.Join(15000);
        }
    }

    /// <summary>
    /// Process groups
    /// </summary>
    /// <param name="statistics"></param>
    /// <param name="groupIdentifiers"></param>
    /// <param name="dbAccess"></param>
    /// <returns></returns>
    private List<GoogleContactGroup> ProcessGroups(IUserStatistics statistics, List<GoogleGroupIdentifier> groupIdentifiers, IDbAccess dbAccess)
    {
        Logger.Debug("Processing Groups");
        var googleGroups = new List<GoogleContactGroup>();
        // Every row stored under this user's id is visited; rows whose Load returns false are
        // skipped without a result.
        var tableEntries = dbAccess.GetEntries("UserId", statusText);
        for (var i = 0; i < tableEntries.Length; i++)
        {
            var group = new InternalGroup(configuration, statusText);
            if (group.Load(tableEntries[i].Id))
            {
                Logger.Debug("Processing Group: {Group}", JsonConvert.SerializeObject(group));
                // googleGroups goes by ref because GroupHandler swaps in a fresh list after
                // flushing ten; passed by value, this method would keep the already-sent list and
                // send those groups again at the end.
                GroupHandler(statistics, groupIdentifiers, dbAccess, ref googleGroups, group.Id, group.Name, group.SystemGroup, configuration.RetainLocalData);
            }
        }

        return googleGroups;
    }
    
    /// <summary>
    /// Process address books
    /// </summary>
    /// <param name="statistics"></param>
    /// <param name="groupIdentifiers"></param>
    /// <param name="dbAccess"></param>
    /// <returns></returns>
    private List<GoogleContactGroup> ProcessAddressBooks(IUserStatistics statistics, List<GoogleGroupIdentifier> groupIdentifiers, IDbAccess dbAccess)
    {
        Logger.Debug("Processing Address Books");
        var googleGroups = new List<GoogleContactGroup>();
        var tableEntries = dbAccess.GetEntries("UserId", statusText);
        for (var i = 0; i < tableEntries.Length; i++)
        {
            var addressBook = new InternalAddressBook(configuration, statusText);
            if (addressBook.Load(tableEntries[i].Id))
            {
                // The main contacts folder is not a group, so it is never turned into one.
                if (addressBook.Name == "%%MAIN_CONTACTS_FOLDER%%")
                {
                    continue;//ignore main contacts
                }
                Logger.Debug("Processing AddressBook: {AddressBook}", JsonConvert.SerializeObject(addressBook));
                // Address books have no system-group value and always keep their local row, since
                // retainLocalData is passed as true.
                GroupHandler(statistics, groupIdentifiers, dbAccess, ref googleGroups, addressBook.Id, addressBook.Name, null, true);
            }
        }

        return googleGroups;
    }
    
    /// <summary>
    /// Classifies one local group against the Google identifiers, then either records it as
    /// existing or queues a create, flushing the queue once it holds ten.
    /// </summary>
    private void GroupHandler(IUserStatistics statistics, List<GoogleGroupIdentifier> groupIdentifiers, IDbAccess dbAccess,
        ref List<GoogleContactGroup> googleGroups, string id, string groupName, string? grouSystemGroup, bool retainLocalData = false)
    {
        var annotatedId = id;
        var annotatedGroupName = groupName;
        var index_created = false;
        // Counts as existing when a Google group carries the same non-empty local id and the same
        // name, or when the local group has any system-group value, so system groups are never
        // created. Example: Google holds "17"/"Friends"; local 17/"Friends" lands here, local
        // 17/"Family" does not.
        if (groupIdentifiers.Any(_ => !string.IsNullOrEmpty(_.Id) && _.Id == annotatedId && _.Name == annotatedGroupName) 
            || !string.IsNullOrEmpty(grouSystemGroup))
        {
            Logger.Debug("Group: '{GroupName}' already exists", annotatedGroupName);
            statistics.GroupImportSuccess++;
            var itemResult = new ItemResultImport(configuration, statusText)
            {
                Id = annotatedId,
                DetailedType = MessageType.Group.ToString(),
                UserId = statusText,
                Code = ItemResult.RESULT_SUCCESS_EXISTS,
                Details = $"Title: {annotatedGroupName}",
                Reason = "Group already exists"
            };
            itemResult.Save(true);
            // Only groups recorded as existing lose their local row here, and only when local data
            // is not retained.
            if (!retainLocalData)
            {
                dbAccess.Delete(annotatedId);
            }
        }
        else if (groupIdentifiers.Any(_ => _.Id != annotatedId && _.Name == annotatedGroupName))
        {
            // Triggered by any Google group with the same name but another id, including Google
            // groups without GroupId client data (empty id). Example: Google holds ""/"Friends",
            // so local 18/"Friends" is created as "Friends_". Exactly one underscore is added,
            // whether or not "Friends_" is itself taken.
            Logger.Debug("Group: '{GroupName}' already exists with different Id, creating with underscore suffix", annotatedGroupName);
            annotatedGroupName += "_";
            _annotatedNames[annotatedId] = annotatedGroupName;
            index_created = true;
        }
        else
        {
            Logger.Debug("Group: '{GroupName}' does not exist, creating", annotatedGroupName);
            index_created = true;
        }

        if (index_created)
        {
            var googleGroup = GoogleContactGroup.CreateGroup(annotatedId, annotatedGroupName);
            googleGroups.Add(googleGroup);
        }

        // Process the Groups in batches of 10
        if (googleGroups.Count == 10)
        {
            // At most one group is added per call, so the count cannot skip past ten.
            ExecuteGroupChanges(googleGroups, dbAccess, statistics, _userEmail);
            googleGroups = new List<GoogleContactGroup>();
        }
    }

    
    private List<GoogleGroupIdentifier> GetGroupIdentifiers()
    {
        List<ContactGroup> existingGroups = _googleService.GetContactGroups(false);
        var existingGroupIdentifiers = GetGroupIdentifiers(existingGroups, "GroupId");
        Logger.Debug("Found {GroupIdentifiersCount} existing groups", existingGroupIdentifiers.Count);
        
        return existingGroupIdentifiers;
    }
    
    private List<GoogleGroupIdentifier> GetGroupIdentifiers(List<ContactGroup> groups, string userDefinedField)
    {
        var existingGroups = new List<GoogleGroupIdentifier>();
        
        Logger.Debug("Reading Google groups");
        
        foreach (ContactGroup group in groups)
        {
            // Unnamed Google groups match under "Unknown".
            var name = string.IsNullOrEmpty(group.Name) ? "Unknown" : group.Name;
            // The id stays empty when the group has no client data or no entry with the given key;
            // the existence check ignores empty ids, so such groups can only cause the name-clash
            // branch.
            var id = string.Empty;

            if (group.ClientData != null)
            {
                var clientData = group.ClientData.FirstOrDefault(_ => _.Key == userDefinedField);
                if (clientData != null)
                {
                    id = clientData.Value;
                }
            }

            var existingGroup = new GoogleGroupIdentifier
            {
                Id = id,
                Name = name,
                ResourceName = group.ResourceName
            };

            existingGroups.Add(existingGroup);
        }

        return existingGroups;
    }
    
    /// <summary>
    /// Each string is passed to InternalGroup.Load and, if it loads, rebuilt as a create using the
    /// clash-suffixed name when one was recorded for that id; strings that fail to load are
    /// dropped.
    /// </summary>
    private List<GoogleContactGroup> CreateGoogleGroups(List<string> groupNames)
    {
        var googleGroups = new List<GoogleContactGroup>();
        foreach (string groupName in groupNames)
        {
            var group = new InternalGroup(configuration, statusText);
            if (group.Load(groupName))
            {
                var googleGroup = GoogleContactGroup.CreateGroup(group.Id,
                    _annotatedNames.TryGetValue(group.Id, out var annotatedName) ? annotatedName : group.Name);
                googleGroups.Add(googleGroup);
            }
        }

        return googleGroups;
    }
    
    private void ProcessGroupResults(List<string> groupNames, IDbAccess dbAccess, IUserStatistics statistics, string userEmail)
    {
        List<GoogleContactGroup> googleGroups = CreateGoogleGroups(groupNames);
        // Waits per the base class's backoff before resending.
        ApplyBackoff();
        // This can recurse back through ExecuteGroupChanges, so nested resends continue until
        // nothing is returned or the limit throws.
        ExecuteGroupChanges(googleGroups, dbAccess, statistics, userEmail);
    }

    private void ExecuteGroupChanges(List<GoogleContactGroup> googleGroups, IDbAccess dbAccess, IUserStatistics statistics,
        string userEmail)
    {
        Logger.Debug("Sending batch of size {GroupsCount}", googleGroups.Count);
        
        var brs = ExecuteGroups(googleGroups);

        MemoryUtils.FlushMemory(true);

        // Validate the changes have worked
        var resend = ItemResultsHelper.ProcessResults(configuration, dbAccess, statistics, brs.ToArray(), MessageType.Group,
            statusText);

        // An empty resend list ends the cycle for this batch.
        if (resend.Count > 0)
        {
            // Throws once retryAttempt reaches GMailRetryCount; for example, a count of 3 fails
            // when retryAttempt is 3 or more. The exception aborts the import for this user.
            if (retryAttempt > (configuration.GMailRetryCount - 1))
            {
                Logger.Warn(
                    "Retry count exceeded for batch processing with code 503. Account processing failed");

                throw new GoogleImporterException($"Retry count exceeded for batch processing with code 503. Account processing failed.");    
            }

            ProcessGroupResults(resend, dbAccess, statistics, userEmail);
        }
        else
        {
            // A clean round resets the shared counter, so the next batch starts from the first
            // attempt.
            retryAttempt = 1;
        }
    }
    
    /// <summary>
    /// Sends each group in its own call; an exception on one group becomes a failure result
    /// carrying its message, and the others are still sent.
    /// </summary>
    private List<BatchResult> ExecuteGroups(IEnumerable<GoogleContactGroup> googleGroups)
    {
        var brs = new List<BatchResult>();
        foreach (GoogleContactGroup googleGroup in googleGroups)
        {
            var br = new BatchResult
            {
                Id = googleGroup.Guid,
            };

            try
            {
                var suffix = string.Empty;

                switch (googleGroup.Operation)
                {
                    case InternalContact.ContactOperation.Add:

                        // Add the group
                        _googleService.CreateContactGroup(googleGroup.Entry, false);

                        suffix = "Created";
                        break;
                    case InternalContact.ContactOperation.Update:

                        // Update the group
                        _googleService.UpdateContactGroup(googleGroup.Entry, false);

                        suffix = "Updated";
                        break;
                    default:
                        // Groups with any other operation get no BatchResult at all, because
                        // continue skips the add at the end of the loop.
                        continue;
                }

                br.Code = ItemResult.RESULT_SUCCESS;
                br.Reason = suffix;
            }
            catch (Exception ex)
            {
                br.Code = ItemResult.RESULT_FAILURE;
                br.Reason = ex.Message;
            }

            brs.Add(br);
        }

        return brs;
    }
}
