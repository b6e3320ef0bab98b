/*
 * Persists internal document records. Each record is written on its own, under a per-user mutex in
 * multi-server mode. SendDocumentRecords drains the per-user cache databases into the master
 * record table by bulk insert. Records from a failed sync stay in a static pending list and join
 * the next attempt; more than ten consecutive failed syncs make the next call throw
 * SynchronizeException. On a final sync the drained cache files are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
	public class DocumentRecordManager
	{
		private static readonly Logger _logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Core.Processors");
		private static readonly object _lockObject = new();
		/// <summary>
		/// Records from failed syncs, kept for the process lifetime and retried by the next
		/// SendDocumentRecords; changed only under _lockObject.
		/// </summary>
		private static readonly List<InternalDocumentRecord> _docRecords = [];

		public DocumentRecordManager()
		{ }

		/// <summary>
		/// Counts consecutive failed syncs; a successful sync resets it to zero.
		/// </summary>
		private static int _syncFailures = 0;

		public static void CheckCreateInternalDocumentRecordSchema(Configuration configuration)
		{
			if (configuration.RecordDocumentIds)
			{
				_logger.Debug("Will Check and Create Schema if Not Found For {Type}.", typeof(InternalDocumentRecord));
				var db = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord));
				db.CheckSchema();
			}
		}

		public static void WriteDocumentRecord(Configuration configuration, InternalDocumentRecord record)
		{
			if (configuration.MultiServerMigration)
			{
				// Uses the same per-user mutex key that SendDocumentRecords takes while draining
				// that user's cache, so a write and a drain for one user do not overlap.
				MutexLocker.LockAndExecute(() => record.Save(), GetMutexKey(configuration, record.UserId));
			}
			else
			{
				record.Save();
			}
		}

		private static string GetMutexKey(Configuration configuration, string userId)
		{
			return $"{MutexLocker.DocumentMutexId}{configuration.ApplicationName}{userId}";
		}

		/// <summary>
		/// Sync Document Records to Document Record table
		/// </summary>
		public static void SendDocumentRecords(Configuration configuration, IEnumerable<string> userIds, bool final = false)
		{
			// Checked before the lock and reset only inside a successful sync, so after 11
			// straight failures every later call throws without trying.
			if (_syncFailures > 10)
			{
				throw new SynchronizeException();
			}

			lock (_lockObject)
			{
				var recordBag = new List<InternalDocumentRecord>();

				try
				{
					var recordsToDelete = new List<string>();

					foreach (var userId in userIds)
					{
						MutexLocker.LockAndExecute(() =>
						{
							var tempDbLocation = configuration.StorageContext.Database.GetDocumentRecordCacheLocation(configuration.ApplicationName, userId);
							if (File.Exists(tempDbLocation))
							{
								var dbFile = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), userId, true, false);
								recordBag.AddRange(dbFile.GetObjects<InternalDocumentRecord>());
								// The cache is cleared right after its records are read, so from
								// here recordBag, and after a failure _docRecords, hold them.
								dbFile.Clear();
								if (final)
								{
									recordsToDelete.Add(tempDbLocation);
								}
							}
						}, GetMutexKey(configuration, userId));
					}

					if (_docRecords.Count > 0)
					{
						_logger.Debug("Adding {Count} previously failed document records.", _docRecords.Count);
						recordBag.AddRange(_docRecords);
					}

					if (recordBag.Count > 0)
					{
						var d = new List<Dictionary<string, object>>();
						foreach (var r in recordBag)
						{
							d.Add(r.AsDictionary());
						}

						var db = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), "master", true);
						db.BulkInsert(d);
					}

					// Pending records are dropped only after the bulk insert has succeeded.
					_docRecords.Clear();
					// Cache files are removed only on a final sync after the insert succeeded; a
					// failed delete is logged and skipped.
					if (final && recordsToDelete.Count > 0)
					{
						foreach (var r in recordsToDelete)
						{
							try
							{
								DatabaseCreator.SQLiteClearAllPools();
								File.Delete(r);
								_logger.Warn("Documents records deleted {Path}.", r);
							}
							catch (Exception ex)
							{
								_logger.Warn("Document records could not be deleted {Path} due to {Message}.", r, ex.Message);
							}
						}
					}

					Interlocked.Exchange(ref _syncFailures, 0);
				}
				catch (Exception e)
				{
					Interlocked.Increment(ref _syncFailures);
					// The bag's records that are not pending yet join the pending list, so previously
					// failed records are kept even when the failure came before they were added to
					// the bag, and all are retried next time.
					_docRecords.AddRange(recordBag.Except(_docRecords));
					_logger.Warn("Synchronizing with document records failed with {Count} records due {Message}", recordBag.Count, e.Message);
					// A final sync rethrows after keeping the records pending; other syncs swallow
					// the error.
					if (final)
					{
						throw;
					}
				}
			}
		}
	}
}
