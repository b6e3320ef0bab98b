/*
 * Failed-item retry entries stored per configuration id and user. It supports paged reads with
 * page number and size, merging a batch, and deletes by identity ids, by configuration or by user.
 * It also looks up which message types failed, for all users as sets keyed by user or as one set
 * for a single user.
 */
using MelveVia.Migrate.Migration.Core.SqlDatabase.Entries;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces
{
    public interface IDomainFailedItemRetryRepository
    {
        IList<DomainFailedItemRetryEntry> GetItems(Guid configurationId, string userId, int pageNumber, int pageSize);
        void MergeItems(Guid configurationId, IList<DomainFailedItemRetryEntry> items);
        void DeleteItems(IList<long> identityIds);
        void DeleteItemsForConfiguration(Guid configurationId);
        void DeleteItemsForUser(Guid configurationId, string userId);
        IReadOnlyDictionary<string, IReadOnlySet<MessageType>> GetFailedItemTypesByUser(Guid configurationId);
        IReadOnlySet<MessageType> GetFailedItemTypesForUser(Guid configurationId, string userId);
    }
}
