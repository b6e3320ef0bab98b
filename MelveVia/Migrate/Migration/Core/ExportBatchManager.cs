using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Handles the management of import batches for an import.
	/// Two implementations are possible: thread-specific and in-memory
	/// thread-specific will use a database
	/// in-memory suffers from high memory usage with large imports (i.e. >= 1x10^6 items)
	/// It would also need significant code change to accommodate multiple import threads writing to the batch manager
	/// An alternative option would be to split the import across threads and on completion, aggregate the outputs
	/// but this is a change which will come in the future once we require it to increase import performance (aka speed)
	/// </summary>
	public class ExportBatchManager : IExportBatchManager
	{
        /// <summary>
        /// Name of the SQLite-backed store holding the item ids of each batch.
        /// </summary>
        public const string MIGRATION_API_IMPORT_BATCH = @"MigrationApiImportBatch";
        private readonly Dictionary<string, Batch> _currentBatches = new Dictionary<string, Batch>();
        private readonly SqliteBackedDictionary<List<string>> _currentBatchesItems;
		private readonly int _maxCount;
		private readonly long _maxSize;
		private static readonly Logger _logger = LogManager.GetLogger("ExportBatchManager");

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportBatchManager"/> class.
		/// </summary>
		/// <param name="maxPackageSize">Maximum package size</param>
		/// <param name="maxPackageItems">Maximum package items</param>
		public ExportBatchManager(Configuration configuration, string userId, long maxPackageSize, int maxPackageItems)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsEmpty(userId, nameof(userId));
			ThrowIf.Argument.IsNegativeOrZero(maxPackageSize, nameof(maxPackageSize));
			ThrowIf.Argument.IsNegativeOrZero(maxPackageItems, nameof(maxPackageItems));
			this._maxSize = maxPackageSize;
			this._maxCount = maxPackageItems;
			// A cache size of zero keeps every batch item list in the database rather than in
			// memory, so large imports stay low on memory.
			_currentBatchesItems = new SqliteBackedDictionary<List<string>>(
                configuration, 
                userId, 
                MIGRATION_API_IMPORT_BATCH, 
                true){
				CacheSize = 0
			};
        }

		/// <summary>
		/// Processes the files versions.
		/// </summary>
		/// <param name="id">Item Id</param>
		/// <param name="fileVersionsTotalSize">File versions total size</param>
		/// <param name="fileVersionsTotalCount">File versions total count</param>
		public void ProcessAllFileVersions(string id, long fileVersionsTotalSize, int fileVersionsTotalCount, bool isGoogleNativeFile = false)
		{
			// All versions of a file are added as one unit, so a file's versions are never split
			// across batches.
			ProcessBatchItem(fileVersionsTotalSize, fileVersionsTotalCount, id, isGoogleNativeFile);
		}

		/// <summary>
		/// Clears the batches.
		/// </summary>
		public void ClearBatches()
		{
			this._currentBatches.Clear();
			// Both the in-memory totals and the stored item lists are cleared, so the two stay in
			// step.
			this._currentBatchesItems.Clear();
		}

        /// <summary>
        /// Get the batches which have content but are not closed
        /// </summary>
        /// <returns></returns>
        public List<string> PartialBatches() {
            _logger.Trace(
                "Current batches {0}",
                string.Join(
                    Environment.NewLine,
                    _currentBatches.Select(c => $"Id:{c.Key} {c.Value}")
                )
            );
            if (!_currentBatches.Any()) {
                return new List<string>(0);
            }

            // Batches already returned by CompletedBatches are removed first, so this lists only
            // open ones.
            return _currentBatches.Keys.ToList();
        }

		/// <summary>
		/// Gets the completed batches.
		/// </summary>
		/// <returns>Returns a list of batches ready to be cleaned and migrated</returns>
		public List<string> CompletedBatches()
		{
            // an item has been added
            // if any batches are full then return true
            List<KeyValuePair<string, Batch>> keyValuePairs = this._currentBatches.Where(IsBatchFull).ToList();

			foreach (KeyValuePair<string, Batch> keyValuePair in keyValuePairs)
			{
				_logger.Trace($"Removing complete batch {{ BatchId={keyValuePair.Key} }}: {{ Batch={keyValuePair.Value} }}");
				// A completed batch leaves the in-memory set, but its item list stays in the
				// database for the caller to read.
				this._currentBatches.Remove(keyValuePair.Key);
			}

			return keyValuePairs.Select(c => c.Key).ToList();
		}

        private void SaveBatchItem(string batchItemId, KeyValuePair<string, Batch> pair) {
            if (!this._currentBatchesItems.ContainsKey(pair.Key)) {
                _logger.Trace($"Adding batch id {{ BatchId={pair.Key} }}: {{ Batch={pair.Value} }} item {batchItemId} to db");
                this._currentBatchesItems.Add(pair.Key, new List<string> { batchItemId });
            }
            else {
                var batchFiles = this._currentBatchesItems[pair.Key];
                batchFiles.Add(batchItemId);
                // The list is written back so the change reaches the SQLite-backed store and is
                // not kept only in memory.
                this._currentBatchesItems[pair.Key] = batchFiles;
                _logger.Trace($"Item added to batch. Batch id {{ BatchId={pair.Key} }} Batch Items {string.Join("; ", batchFiles.Select(c=> c))}");
            }
        }

		private void ProcessBatchItem(long size, int count, string id, bool isForGoogleNativeFile)
		{
            bool result;
            // Google native files skip the search for an open batch and always get a batch of
            // their own.
            if (!isForGoogleNativeFile) {
                // for each batch in the list
                // if adding this item doesn't go over the batch size or the max number of items, add it, otherwise create a new one
                foreach (KeyValuePair<string, Batch> pair in this._currentBatches) {
                    long projectedSize = pair.Value.Size + size;
                    int projectedCount = pair.Value.Count + count;
                    // An item fits only if both limits hold; with a limit of 100 items, 95 plus 5
                    // fits but 95 plus 6 opens a new batch.
                    result = projectedSize <= this._maxSize && projectedCount <= this._maxCount;
                    if (result) {
                        pair.Value.Count += count;
                        pair.Value.Size += size;
                        // This updates the value of an existing key while enumerating, and the
                        // method returns at once right after.
                        this._currentBatches[pair.Key] = pair.Value;
                        SaveBatchItem(id, pair);
                        return;
                    }
                }
            }

            // Batches for google native files are always 0 bytes lenght.
            // this is causing the issue the complete batches never leaves the import queue and those items never move to the Process part.
            // We need to create a new batch to carry the Native file.
            // this is done to avoid the DELETE and UPDATE Batch list.

            // if we received a null, or the item didn't fit in an existing batch, create a new one and add it to the list
            string batchId = Guid.NewGuid().ToString();
            // An item larger than the size limit still gets a new batch of its own, so no item is
            // ever rejected.
            var pair2 = new KeyValuePair<string, Batch>(batchId, new Batch(size, count, isForGoogleNativeFile));
            this._currentBatches.Add(batchId, pair2.Value);
            SaveBatchItem(id, pair2);
        }

		/// <summary>
		/// Determines if a batch is full.
		/// With respect to Size and Count of items
		/// </summary>
		/// <param name="arg">Batch which is checking.</param>
		/// <returns></returns>
		private bool IsBatchFull(KeyValuePair<string, Batch> arg)
		{
			// Google native batches count as full at once because their size is zero and would
			// never reach the size limit.
			return arg.Value.Size >= this._maxSize || arg.Value.Count >= this._maxCount || arg.Value.IsForGoogleNativeFile;
		}
	}
}
