using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    /// <summary>
    /// The options argument defaults to null, so an invoker may call the getter with no arguments.
    /// </summary>
    public delegate IDisposableSourceStream DisposableStreamGetter(DisposableStreamGetterOptions options = null);

    /// <summary>Refreshes the per-document hash + transform recorded by a preview scan.</summary>
    public delegate FileHashRefresh GetRefreshedSourceFileHash(string originalLocation);

    /// <summary>
    /// Tracks which items are imported for one user so that items already done are skipped. It is
    /// disposable and should be disposed once the user's run ends.
    /// </summary>
    public interface IImportMonitor : IDisposable
    {
        /// <summary>
        /// The user this monitor is tracking; implementations are expected to read it when
        /// resolving per-user data.
        /// </summary>
        UserConfiguration User { get; set; }
        DisposableStreamGetter SourceStreamGetter { get; set; }
        Func<InternalSpaceMessageAttachment,string, Stream> MessageAttachmentSourceStreamGetter { get; set; }
        Func<InternalCustomEmoji,string, Stream> CustomEmojiSourceStreamGetter { get; set; }
        GetRefreshedSourceFileHash GetRefreshedFileHash { get; set; }

        /// <summary>Resolves SharePoint sharing links during CoOp DFS phases; otherwise stays null.</summary>
        ISharingLinkResolver SharingLinkResolver { get; set; }
        
        /// <summary>Prepopulate the import monitor with dedup data from the destination</summary>
        /// <param name="statistics">The statistics object used for tracking user statistics</param>
        /// <param name="forceInitialise">Bypasses the configuration but still obeys the source of the user</param>
        /// <remarks>This method pulls IDs of previously imported/exported records and builds caches
        /// of that information. This allows the program to skip over items already successfully processed
        /// instead of starting from the beginning. This method will only build the cache if instructed via
        /// the configuration settings and always will be disabled when the migration to the cloud destination
        /// does not support it. For example PST and Unix destinations do not support this feature.</remarks>
        void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false);
        void PreProcess(UserConfiguration userConfiguration);
        /// <summary>
        /// Records or checks one imported item by its id and size, keyed by message type.
        /// </summary>
        void CheckImport(string id, long messageSize, IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null);
        void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null);
        void ProcessCalendar(IUserStatistics statistics);
        void ProcessContacts(IUserStatistics statistics, bool systemAddressBook);
        void ProcessSites(IUserStatistics statistics);
        void ProcessTasks(IUserStatistics statistics);
        void ProcessUserItems(IUserStatistics statistics);
        void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics);
        void ProcessNotes(IUserStatistics statistics);
        /// <summary>
        /// The isFolder flag lets folders and files be tracked apart under the same id space.
        /// </summary>
        void ProcessDocument(string id, IUserStatistics statistics, bool isFolder);
        /// <summary>
        /// PostProcess runs after import; PostExportComplete runs after the export has finished.
        /// </summary>
        void PostProcess(IUserStatistics statistics);
        void PostExportComplete(IUserStatistics statistics);
        /// <summary>
        /// Returns true if the destination already holds this item. The date and sourceId arguments
        /// are optional and narrow the match.
        /// </summary>
        bool HadDestinationItem(MessageType type, string id, DateTime? date = null, string sourceId = null);
        /// <summary>
        /// Returns a stable id for the user, which may differ from the user's display identifiers.
        /// </summary>
        string GetUserStableId(UserConfiguration user);
        IDictionary<string, long> GetApiStats();
        FolderOperationResult ExecuteFolderOperation(FolderOperation operation, IUserStatistics userStatistics);
        /// <summary>
        /// Returns a list because a single source id may map to several destination documents.
        /// </summary>
        List<DestinationDocumentBySourceId> TryGetDestinationDocumentBySourceId(string sourceId);
    }
}
