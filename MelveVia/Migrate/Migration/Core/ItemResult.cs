/*
 * Records the outcome of migrating one item for one user and keeps the per-user statistics in step
 * with what is stored. Each static Save* helper turns its inputs into a code through CodeFor.
 * SaveGenericResult then fills an ItemResultExport or ItemResultImport with id, code, reason, type
 * and details, traces it and calls Save. Save opens the per-user table for the instance's runtime
 * type, plus a success or failure table chosen by code and operation. It writes a cache entry and
 * hands the record to the registered IItemResultSaveStrategy. Save treats codes 200 and 201 as
 * success and any other code as failure, and most helpers count statistics the same way.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Superclass of the Success and Failures
    /// </summary>
	public class ItemResult : IComparable<ItemResult>, IComparable
	{
		/// <summary>
		/// Save and most helpers test for success as Code == 200 or Code == 201, so 400, 500 and
		/// 501 all go to the failure table in Save.
		/// </summary>
		public const int RESULT_SUCCESS = 200;
		public const int RESULT_SUCCESS_EXISTS = 201;
		public const int RESULT_FAILURE_EXISTS = 400;
		public const int RESULT_FAILURE = 500;
		public const int RESULT_WARNING = 501; // Indicates a warning was issued for the item

		/// <summary>
		/// The code the Save*Result helpers take when the caller names none: RESULT_FAILURE when an
		/// exception is passed, RESULT_SUCCESS when not (see CodeFor).
		/// </summary>
		public const int CODE_BY_EXCEPTION = 0;

		/// <summary>
		/// An explicit code wins over the exception: CodeFor(ex, 201) returns 201 even though ex is
		/// set. Because 0 is the sentinel, a caller can never store code 0 through the helpers that
		/// call this.
		/// </summary>
		private static int CodeFor(Exception ex, int code)
		{
			if (code != CODE_BY_EXCEPTION)
			{
				return code;
			}

			return ex == null ? RESULT_SUCCESS : RESULT_FAILURE;
		}

        public const string STR_NULL_REFERENCE_EN = "object reference not set to an instance of an object";
		public const string STR_MEM_ALLOC_EN = "An error occurred in allocating memory";
		public const string STR_BAD_ATTACHMENT_EN = "BadAttachment";
		public const string STR_INVALID_RFC822_EN = "Invalid RFC 822 Message:";

		public const string STR_REASON_GENERIC_FAILURE = "Item is corrupt";
		public const string STR_REASON_BAD_ATTACHMENT_EN = "Message contains an attachment that is not permitted";
		public const string STR_REASON_INVALID_RFC822_EN = "Invalid message.";

		public const string MESSAGE_TYPE_APPOINTMENT = "Appointment";
		public const string MESSAGE_TYPE_CONTACT = "Contact";
		public const string MESSAGE_TYPE_DOCUMENT = "Document";
		public const string MESSAGE_TYPE_FOLDER = "Folder";
		public const string MESSAGE_TYPE_GROUP = "Group";
		public const string MESSAGE_TYPE_MAIL = "Mail";
		public const string MESSAGE_TYPE_OTHER = "Other";
		public const string MESSAGE_TYPE_NOTE = "Note";
		public const string MESSAGE_TYPE_TASK = "Task";
		public const string MESSAGE_TYPE_GROUP_MEMBER = "GroupMember";
		public const string MESSAGE_TYPE_CHAT_MESSAGE = "ChatMessage";
		public const string MESSAGE_TYPE_SITE_METADATA = "SiteMetadata";
		public const string MESSAGE_TYPE_GOOGLE_SPACE = "GoogleSpace";

		/// <summary>
		/// Process-wide sets of warning ids already issued, one for exports and one for imports, so
		/// the same source id can get a warning on both sides. Being static, they are shared by
		/// every user and instance, and nothing here removes entries.
		/// </summary>
		private static HybridSet<string> HYBRID_EXPORT_WARNING_TRACKER = new HybridSet<string>(true);
		private static HybridSet<string> HYBRID_IMPORT_WARNING_TRACKER = new HybridSet<string>(true);

		/// <summary>
		/// Table handles opened lazily by the first Save and reused by later Saves on the same
		/// instance. db_export is opened with the UserId current at that first Save, so changing
		/// UserId afterwards does not reopen it.
		/// </summary>
		private IDbAccess db_export;
		private IDbAccess db_import_fail;
		private IDbAccess db_import_sucess;

		/// <summary>
		/// Chooses between the export and import success/failure tables in Save. It stays at its
		/// default of Export (0) unless the three-argument constructor or Operation sets it.
		/// </summary>
		private OperationType m_type;
		/// <summary>
		/// Null when the parameterless constructor is used. Save reads it without a check, so such
		/// an instance must not be saved, and SetReason then applies no replacements.
		/// </summary>
		private readonly Configuration _configuration;

		/// <summary>
		/// When no exception is passed, SaveGenericResult uses four of these as the Reason: 201
		/// gives Already Exists, 200 Created, 501 Warning and 500 Failed.
		/// </summary>
		public const string STATUS_ALREADY_EXISTS = "Already Exists";
		public const string STATUS_CREATED = "Created";
		public const string STATUS_UPDATED = "Updated";
		public const string STATUS_IDENTICAL = "Identical";
		public const string STATUS_DELETED = "Deleted";
		public const string STATUS_WARNING = "Warning";
		public const string STATUS_FAILED = "Failed";

        /// <summary>
        /// Chains to the configuration constructor first, so ApplicationName is filled before the
        /// operation type and user are set.
        /// </summary>
        public ItemResult(Configuration configuration, string userName, OperationType type) : this(configuration) 
		{
			m_type = type;

            UserId = userName;
		}

		/// <summary>
		/// These defaults describe a success, so an instance saved without setting Code goes to the
		/// success table.
		/// </summary>
		private string m_reason = "The operation completed successfully";
		private string m_detail = string.Empty;
		private string m_type_detailed = string.Empty;
		private int m_code = RESULT_SUCCESS;
		private string m_id = string.Empty;
		private string m_user = string.Empty;
		private string m_appName = string.Empty;
		/// <summary>
		/// Optional retry record that the export helpers pass through; the import helpers here
		/// never assign it.
		/// </summary>
		private FailedItemRetry m_failedItem;

		public ItemResult()
		{

		}

        /// <summary>
        /// ApplicationName falls back to an empty string when configuration or its ApplicationName
        /// is null, so it is not null right after this constructor.
        /// </summary>
        public ItemResult(Configuration configuration)
        {
            _configuration = configuration;
            ApplicationName = configuration?.ApplicationName ?? string.Empty;
        }

        /// <summary>
        /// Exposes the operation as its int value. The setter casts any int, and Save only tests
        /// for Export, so any value other than 0 selects the import tables.
        /// </summary>
        public int Operation
		{
			get { return (int)m_type; }
			set { this.m_type = (OperationType)value; }
		}

		public string DetailedType
		{
			get { return m_type_detailed; }
			set { this.m_type_detailed = value; }
		}

		public int Code
		{
			get { return m_code; }
			set { this.m_code = value; }
		}

		/// <summary>
		/// SaveGenericResult fills this with a GUID when no item id is given, and
		/// RecordItemExportFailure uses Unknown- plus a GUID, so results built by those helpers
		/// never carry a null id.
		/// </summary>
		[PrimaryKey(true, true, false)]
		public string Id
		{
			get { return m_id; }
			set { this.m_id = value; }
		}

		public string Reason
		{
			get { return m_reason; }
			// A null value clears the reason to an empty string without consulting the
			// replacements. Any other value goes through SetReason for replacement and truncation.
			set
			{
				if (value == null)
				{
					m_reason = string.Empty;
					return;
				}

				SetReason(value);
			}
		}

		[AllowNull(true)]
		public virtual FailedItemRetry FailedItem
		{
			get { return m_failedItem; }
			set { m_failedItem = value; }
		}

		/// <summary>
		/// Only the first replacement whose Name occurs anywhere in the text, ignoring case,
		/// applies, and it replaces the whole reason rather than just the matching part. For
		/// example, a pair with Name "timeout" and Value "Service busy" turns "Request Timeout
		/// after 30s" into "Service busy". The result is then cut to its first 2048 characters, so
		/// an over-long replacement value is cut too.
		/// </summary>
		private void SetReason(string r)
		{
			if (_configuration != null && _configuration.ResultReplacements.Count > 0)
			{
				foreach (var pair in _configuration.ResultReplacements)
				{
					if (r.IndexOf(pair.Name, StringComparison.InvariantCultureIgnoreCase) != -1)
					{
						r = pair.Value;
						break;
					}
				}
			}

			this.m_reason = r;
			
			if (this.m_reason.Length > 2048)
			{ 
				this.m_reason = this.m_reason.Substring(0, 2048); 
			}
		}

		public string Details
		{
			get { return m_detail; }
			// Same null-to-empty rule and 2048-character cut as Reason, but with no replacement
			// step, so details are stored as given apart from length.
			set
			{
				if (value == null)
				{
					m_detail = string.Empty;
					return;
				}

				this.m_detail = value;

				if (this.m_detail.Length > 2048)
				{ 
					this.m_detail = this.m_detail.Substring(0, 2048); 
				}
			}
		}

		/// <summary>
		/// Set by the three-argument constructor and again by SaveGenericResult; Save uses it when
		/// opening the per-user tables.
		/// </summary>
		[CreateIndex(true)]
		public string UserId
		{
			get { return m_user; }
			set { this.m_user = value; }
		}

		public string ApplicationName
		{
			get { return m_appName; }
			set { this.m_appName = value; }
		}

		/// <summary>
		/// Orders results by DetailedType with an ordinal, case-sensitive comparison, so "Mail"
		/// sorts before "appointment". A null argument fails when its DetailedType is read.
		/// </summary>
		public int CompareTo(ItemResult that)
		{
			return string.Compare(this.DetailedType, that.DetailedType, StringComparison.Ordinal);
		}

		/// <summary>
		/// The argument is cast directly, so anything that is not an ItemResult throws
		/// InvalidCastException, and null throws when DetailedType is read. Otherwise it orders
		/// like the typed overload.
		/// </summary>
		public int CompareTo(object obj)
		{
			ItemResult that = (ItemResult) obj;
			return string.Compare(this.DetailedType, that.DetailedType, StringComparison.Ordinal);
		}

		/// <summary>
		/// Writes this result to the per-user table for its own type. It also caches the result in
		/// the matching success or failure table, chosen by Operation. If saveResult is false, only
		/// the tables are opened and nothing is written.
		/// </summary>
		/// <summary>
		/// Saves and writes the result (Save(true)).
		/// </summary>
		public bool Save()
		{
			return Save(true);
		}

		public bool Save(bool saveResult)
		{
            // When crashed users are restarted automatically, the user's InternalProcessingItem
            // entry is deleted on every save, including saves with saveResult false.
            if (_configuration.AutoRestartCrashedUsers)
            {
                InternalProcessingItem.Delete(_configuration, this.UserId);
            }

            if (db_export == null)
			{
				// Passes the runtime type from GetType(), so an ItemResultExport and an
				// ItemResultImport for the same user open their tables by their own types rather
				// than as ItemResult.
				db_export = DbAccessFactory.Create(_configuration, GetType(), UserId, true, false, false);
			}

			// For example, a warning result with Code 501 gets success false here, so the failure
			// table is opened and its cache entry goes there.
			bool success = this.Code == RESULT_SUCCESS || this.Code == RESULT_SUCCESS_EXISTS;

			// Only the table this save needs is opened: a failing result on an export instance
			// opens the export failure table, and any other operation opens the import failure
			// table. The other handle stays null until a result of that kind is saved on this
			// instance.
			if (!success && db_import_fail == null)
			{
				db_import_fail = DbAccessFactory.Create(_configuration, (m_type == OperationType.Export) ? typeof (ItemResultExportFailure) : typeof (ItemResultImportFailure), UserId, true, false, false);
            }

			if (success && db_import_sucess == null)
			{
				db_import_sucess = DbAccessFactory.Create(_configuration, (m_type == OperationType.Export) ? typeof(ItemResultExportSuccess) : typeof(ItemResultImportSuccess), UserId, true, false, false);
            }

            // _resume table can cause missing ItemResult when crashed
            if (WorkerOptions.IsRestarted && db_export.Exists(this))
				return true;

			// Reached only when the restart check above did not find the record. With saveResult
			// false the tables are still opened, but nothing is written and true is returned. The
			// cache is written before the strategy call, so the cache write happens even if the
			// strategy then throws.
			if (saveResult)
			{
                if (!success)
                {
                    ItemResultManager.SaveItemResultCache(_configuration, db_import_fail, this);
                }
                else
                {
                    ItemResultManager.SaveItemResultCache(_configuration, db_import_sucess, this);
				}				

				// Returns the strategy's result; SaveGenericResult and RecordItemExportFailure
				// ignore it.
				return DIProvider.Resolve<IItemResultSaveStrategy>().Save(db_export, this, success);
			}

			return true;
		}

		/// <summary>
		/// The id gets a numeric suffix until the tracker accepts it: if "abc-0" and "abc-1" are
		/// taken, the loop settles on "abc-2", and a null id gives "-0". Exceptions while saving or
		/// counting do not reach the caller. ExportWarning is raised only when the save did not
		/// throw, but the id stays in the tracker either way.
		/// </summary>
		public static void SaveExportWarning(Configuration configuration, IUserStatistics statistics, string id, MessageType messageType, string userId, string message, FailedItemRetry failedItemRetry = null)
		{
			int sequence = 0;
			string id_check = $"{id}-{sequence}";
			while (!HYBRID_EXPORT_WARNING_TRACKER.Add(id_check))
			{
				id_check = $"{id}-{sequence++}";
			}

			try
			{
				SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, id_check, userId, messageType, message, null, RESULT_WARNING);
				statistics.ExportWarning++;
			}
			catch { }
		}

		/// <summary>
		/// Import counterpart with its own tracker, so an id already used for an export warning
		/// starts again at suffix 0 here. It raises TotalImportWarnings and, unlike the export
		/// form, takes no retry record.
		/// </summary>
		public static void SaveImportWarning(Configuration configuration, IUserStatistics statistics, string id, MessageType messageType, string userId, string message)
		{
			int sequence = 0;
			string id_check = $"{id}-{sequence}";
			while (!HYBRID_IMPORT_WARNING_TRACKER.Add(id_check))
			{
				id_check = $"{id}-{sequence++}";
			}

			try
			{
				SaveGenericResult(statistics, new ItemResultImport(configuration, userId), id_check, userId, messageType, message, null, RESULT_WARNING);
				statistics.TotalImportWarnings++;
			}
			catch { }
		}

		

        #region Export methods

        /// <summary>
        /// When itemId is null, SaveGenericResult gives the record a fresh GUID. The reason becomes
        /// the exception's message, or Failed when ex is null, and the folder name only reaches
        /// Details. FolderExportFailure is raised after the save, so it is skipped if the save
        /// throws.
        /// </summary>
        public static void SaveFolderError(Configuration configuration, IUserStatistics statistics, string userId, string folderName, Exception ex, FailedItemRetry failedItemRetry = null, string itemId = null)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.Folder, "Folder " + folderName + " error", ex, RESULT_FAILURE);
			statistics.FolderExportFailure++;
        }

		/// <summary>
		/// Details combine the three text arguments: operationType "Created", folderName "Inbox"
		/// and details "3 items" give "Created: Inbox - 3 items". With no exception and code 200,
		/// the reason is Created, subject to configured replacements.
		/// </summary>
		public static void SaveFolderSuccess(Configuration configuration, IUserStatistics statistics, string folderId, string userId, string folderName, string operationType, string details)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = null }, folderId, userId, MessageType.Folder, $"{operationType}: {folderName} - {details}", null, RESULT_SUCCESS);
            statistics.FolderExportSuccess++;
        }

        /// <summary>
        /// Counting is delegated to two ItemResultsHelper predicates checked in order. A code the
        /// first one accepts is never counted as a failure, and a code neither accepts changes no
        /// counter. Of the import helpers here, it is the only one not using the 200/201 test
        /// directly.
        /// </summary>
        public static void SaveFolderImportResult(Configuration configuration, IUserStatistics statistics, string folderId, string userId, string folderName, string operationType, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), folderId, userId, MessageType.Folder, $"{operationType}: {folderName} - {details}", ex, code);
			
			if (ItemResultsHelper.ShouldCountFolderImport(code))
			{
				statistics.FolderImportSuccess++;
			}
			else if (ItemResultsHelper.ShouldCountFolderImportFailure(code))
			{
				statistics.FolderImportFailure++;
			}
        }

		/// <summary>
		/// Records an exported mail as created, using the same "operation: subject - details"
		/// layout as folders, and raises EmailExportSuccess.
		/// </summary>
		public static void SaveMessageSuccess(Configuration configuration, IUserStatistics statistics, string messageId, string userId, string subject, string operationType, string details)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = null }, messageId, userId, MessageType.Mail, $"{operationType}: {subject} - {details}", null, RESULT_SUCCESS);
			statistics.EmailExportSuccess++;
		}

		/// <summary>
		/// Any code other than 200 or 201, including 400 and 501, is counted as an import failure,
		/// while the stored record keeps the exact code.
		/// </summary>
		public static void SaveMessageImportResult(Configuration configuration, IUserStatistics statistics, string messageId, string userId, string subject, string operationType, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), messageId, userId, MessageType.Mail, $"{operationType}: {subject} - {details}", ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.EmailImportSuccess++;
            }
			else
			{
				statistics.EmailImportFailure++;
			}
        }

		/// <summary>
		/// No item id is taken, so each call stores its error under a new GUID and repeated
		/// failures of the same message appear as separate records.
		/// </summary>
		public static void SaveMessageError(Configuration configuration, IUserStatistics statistics, string userId, string message, Exception ex, FailedItemRetry failedItemRetry = null)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, null, userId, MessageType.Mail, message, ex, RESULT_FAILURE);
			statistics.EmailExportFailure++;
        }

		/// <summary>
		/// Same pattern as SaveMessageError, for appointments: fresh GUID id, code 500, and
		/// AppointmentExportFailure raised after the save.
		/// </summary>
		public static void SaveAppointmentError(Configuration configuration, IUserStatistics statistics, string userId, string message, Exception ex, FailedItemRetry failedItemRetry = null)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, null, userId, MessageType.Appointment, message, ex, RESULT_FAILURE);
			statistics.AppointmentExportFailure++;
        }

		/// <summary>
		/// Unlike the mail and appointment error helpers, this one accepts an itemId; the record is
		/// stored as MessageType.Calendar and counted in CalendarExportFailure.
		/// </summary>
		public static void SaveCalendarError(Configuration configuration, IUserStatistics statistics, string userId, string message, Exception ex, FailedItemRetry failedItemRetry = null, string itemId = null)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.Calendar, message, ex, RESULT_FAILURE);
			statistics.CalendarExportFailure++;
        }

		/// <summary>
		/// Joins the two ids with a pipe: "cal1" and "u7" give "cal1|u7".
		/// </summary>
		public static string BuildCalendarContainerResultId(string calendarId, string userId)
		{
			return $"{calendarId}|{userId}";
        }

		/// <summary>
		/// Stored as MessageType.CalendarContainer but counted in CalendarExportSuccess, the
		/// success side of the counter pair that SaveCalendarError raises on failure.
		/// </summary>
		public static void SaveCalendarContainerSuccess(Configuration configuration, IUserStatistics statistics, string calendarId, string userId, string calendarName, string operationType, string details)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = null }, calendarId, userId, MessageType.CalendarContainer, $"{operationType}: {calendarName} - {details}", null, RESULT_SUCCESS);
			statistics.CalendarExportSuccess++;
		}

		/// <summary>
		/// Takes the code from CodeFor, then raises CalendarImportSuccess for 200 or 201 and
		/// CalendarImportFailure otherwise.
		/// </summary>
		public static void SaveCalendarContainerImportResult(Configuration configuration, IUserStatistics statistics, string calendarId, string userId, string calendarName, string operationType, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), calendarId, userId, MessageType.CalendarContainer, $"{operationType}: {calendarName} - {details}", ex, code);

			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
				statistics.CalendarImportSuccess++;
			}
			else
			{
				statistics.CalendarImportFailure++;
			}
		}

		public static void SaveContactError(Configuration configuration, IUserStatistics statistics, string userId, string message, Exception ex, FailedItemRetry failedItemRetry = null)
		{
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, null, userId, MessageType.Contact, message, ex, RESULT_FAILURE);
			statistics.ContactExportFailure++;
        }

		/// <summary>
		/// isFolder switches both the stored type (DocumentFolder instead of Document) and the
		/// counter pair, so folder and file outcomes are tallied apart. For example, isFolder true
		/// with an exception and code 0 gives 500, a DocumentFolder record and
		/// DocumentFolderExportFailure.
		/// </summary>
		public static void SaveDocumentExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null, bool isFolder = false)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, isFolder ? MessageType.DocumentFolder : MessageType.Document, details, ex, code);
            
			if (isFolder)
			{
				// Folder-specific tracking
				if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
				{
					statistics.DocumentFolderExportSuccess++;
				}
				else
				{
					statistics.DocumentFolderExportFailure++;
				}
			}
			else
			{
				// File-specific tracking
				if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
				{
					statistics.DocumentExportSuccess++;
				}
				else
				{
					statistics.DocumentExportFailure++;
				}
			}
        }

		/// <summary>
		/// The import side has no folder flag: everything is stored as Document and counted in the
		/// document import counters.
		/// </summary>
		public static void SaveDocumentImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.Document, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.DocumentImportSuccess++;
            }
			else
			{
				statistics.DocumentImportFailure++;
			}
        }

		/// <summary>
		/// Despite its name, this stores MessageType.Appointment records and raises the appointment
		/// counters, not the calendar ones.
		/// </summary>
		public static void SaveCalendarExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.Appointment, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.AppointmentExportSuccess++;
            }
			else
			{
				statistics.AppointmentExportFailure++;
			}
        }

		/// <summary>
		/// Like the export form, this uses the Appointment type and the appointment import
		/// counters.
		/// </summary>
		public static void SaveCalendarImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.Appointment, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.AppointmentImportSuccess++;
            }
			else
			{
				statistics.AppointmentImportFailure++;
			}
        }

		/// <summary>
		/// Raises ContactExportSuccess on 200 or 201; otherwise it raises ContactExportFailure, the
		/// same counter SaveContactError uses.
		/// </summary>
		public static void SaveContactExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.Contact, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.ContactExportSuccess++;
            }
			else
			{
				statistics.ContactExportFailure++;
			}
        }

		public static void SaveContactImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.Contact, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.ContactImportSuccess++;
            }
			else
			{
				statistics.ContactImportFailure++;
			}
        }

		public static void SaveGroupExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.Group, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.GroupExportSuccess++;
            }
			else
			{
				statistics.GroupExportFailure++;
			}
        }

		public static void SaveGroupImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.Group, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.GroupImportSuccess++;
            }
			else
			{
				statistics.GroupImportFailure++;
			}
        }

		/// <summary>
		/// Stored as GroupMember and counted in the group member export pair.
		/// </summary>
		public static void SaveGroupMemberExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.GroupMember, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.GroupMemberExportSuccess++;
            }
			else
			{
				statistics.GroupMemberExportFailure++;
			}
        }

		public static void SaveOtherExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.Other, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.OtherExportSuccess++;
            }
			else
			{
				statistics.OtherExportFailure++;
			}
        }

		public static void SaveOtherImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.Other, details, ex, code);
            
			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.OtherImportSuccess++;
            }
			else
			{
				statistics.OtherImportFailure++;
			}
        }

		/// <summary>
		/// Stored with the GoogleSpace type and counted in the GoogleSpace export pair; the import
		/// form below mirrors it.
		/// </summary>
		public static void SaveGoogleSpaceExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.GoogleSpace, details, ex, code);

			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.GoogleSpaceExportSuccess++;
            }
			else
			{
				statistics.GoogleSpaceExportFailure++;
			}
        }

		public static void SaveGoogleSpaceImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.GoogleSpace, details, ex, code);

			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.GoogleSpaceImportSuccess++;
            }
			else
			{
				statistics.GoogleSpaceImportFailure++;
			}
        }

        public static void SaveChatMessageImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.ChatMessage, details, ex, code);

			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.ChatMessageImportSuccess++;
            }
			else
			{
				statistics.ChatMessageImportFailure++;
			}
        }

        /// <summary>
        /// Unlike the other export helpers, it takes no retry record, so FailedItem is not assigned
        /// here.
        /// </summary>
        public static void SaveChatMessageExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId), itemId, userId, MessageType.ChatMessage, details, ex, code);

			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.ChatMessageExportSuccess++;
            }
			else
			{
				statistics.ChatMessageExportFailure++;
			}
        }

        /// <summary>
        /// Chat attachments are stored with the GoogleChatAttachment type but counted in the
        /// ChatAttachment counters.
        /// </summary>
        public static void SaveChatAttachmentImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, MessageType.GoogleChatAttachment, details, ex, code);

			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
                statistics.ChatAttachmentImportSuccess++;
            }
			else
			{
				statistics.ChatAttachmentImportFailure++;
			}
        }

		public static void SaveChatAttachmentExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, string details, Exception ex = null, int code = CODE_BY_EXCEPTION, FailedItemRetry failedItemRetry = null)
		{
			code = CodeFor(ex, code);
			SaveGenericResult(statistics, new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry }, itemId, userId, MessageType.GoogleChatAttachment, details, ex, code);

			if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS)
			{
				statistics.ChatAttachmentExportSuccess++;
			}
			else
			{
				statistics.ChatAttachmentExportFailure++;
			}
		}

		#endregion

		/// <summary>
		/// Writes two records under the same itemId, one export and one import, both with code 201
		/// on success or 500 otherwise. No exception is passed, so the reason is Already Exists or
		/// Failed, and message goes only to Details.
		/// </summary>
		public static void SaveAlreadyMigratedResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId, MessageType type, bool recordDocumentExport = true, bool success = true, string message = "Already Migrated")
		{
            SaveGenericResult(statistics, new ItemResultExport(configuration, userId), itemId, userId, type, message, null, success ? RESULT_SUCCESS_EXISTS : RESULT_FAILURE);
            SaveGenericResult(statistics, new ItemResultImport(configuration, userId), itemId, userId, type, message, null, success ? RESULT_SUCCESS_EXISTS : RESULT_FAILURE);
            
			// Types without a case here, such as Folder, Calendar, CalendarContainer and
			// GoogleSpace, still get both records but no counter changes. recordDocumentExport
			// only matters for Document, DocumentFolder and LinkParser, where false counts the
			// import side alone.
			switch (type)
			{
                case MessageType.Appointment:
                    if (success)
                    {
                        statistics.AppointmentExportSuccess++;
                        statistics.AppointmentImportSuccess++;
					}
					else
                    {
                        statistics.AppointmentExportFailure++;
                        statistics.AppointmentImportFailure++;
					}

                    break;
                case MessageType.Contact:
                    if (success)
                    {
                        statistics.ContactExportSuccess++;
                        statistics.ContactImportSuccess++;
					}
					else
					{
                        statistics.ContactExportFailure++;
                        statistics.ContactImportFailure++;
					}

                    break;
                case MessageType.Group:
                    if (success)
                    {
                        statistics.GroupExportSuccess++;
                        statistics.GroupImportSuccess++;
					}
					else
					{
						statistics.GroupExportFailure++;
						statistics.GroupImportFailure++;
					}

                    break;
                case MessageType.GroupMember:
                    if (success)
                    {
                        statistics.GroupMemberExportSuccess++;
                        statistics.GroupMemberImportSuccess++;
					}
					else
					{
						statistics.GroupMemberExportFailure++;
						statistics.GroupMemberImportFailure++;
					}

                    break;
                case MessageType.Mail:
                    // Mail counting is delegated with the job type from MaasSettings, which is
                    // null when MaasSettings is null.
                    ItemResultsHelper.RecordAlreadyMigratedMail(statistics, configuration.MaasSettings?.JobType, success);

                    break;
                case MessageType.Task:
                    if (success)
                    {
                        statistics.TaskExportSuccess++;
                        statistics.TaskImportSuccess++;
					}
					else
					{
						statistics.TaskExportFailure++;
						statistics.TaskImportFailure++;
					}
					
					break;
                case MessageType.Other:
                    if (success)
                    {
                        statistics.OtherExportSuccess++;
                        statistics.OtherImportSuccess++;
					}
					else
					{
						statistics.OtherExportFailure++;
						statistics.OtherImportFailure++;
					}

                    break;
                case MessageType.Note:
                    if (success)
                    {
                        statistics.NoteExportSuccess++;
                        statistics.NoteImportSuccess++;
					}
					else
					{
						statistics.NoteExportFailure++;
						statistics.NoteImportFailure++;
					}

                    break;
                case MessageType.Document:
                    // Document-specific tracking
                    if (success)
                    {
                        if (recordDocumentExport)
                        {
                            statistics.DocumentExportSuccess++;
                        }

                        statistics.DocumentImportSuccess++;
					}
					else
					{
                        if (recordDocumentExport)
                        {
                            statistics.DocumentExportFailure++;
                        }

                        statistics.DocumentImportFailure++;
					}

                    break;
                case MessageType.DocumentFolder:
                    // Document Folder-specific tracking
                    if (success)
                    {
                        if (recordDocumentExport)
                        {
                            statistics.DocumentFolderExportSuccess++;
                        }

                        statistics.DocumentFolderImportSuccess++;
					}
					else
					{
						if (recordDocumentExport)
                        {
                            statistics.DocumentFolderExportFailure++;
                        }

                        statistics.DocumentFolderImportFailure++;
					}


					break;
                case MessageType.LinkParser:
                    if (success)
                    {
                        if (recordDocumentExport)
                        {
                            statistics.LinkParserExportSuccess++;
                        }

                        statistics.LinkParserImportSuccess++;
					}
					else
					{
                        if (recordDocumentExport)
                        {
                            statistics.LinkParserExportFailure++;
                        }

                        statistics.LinkParserImportFailure++;
					}

                    break;

                case MessageType.ChatMessage:
                    if (success)
                    {
						statistics.ChatMessageExportSuccess++;
						statistics.ChatMessageImportSuccess++;
					}
					else
					{
                        statistics.ChatMessageExportFailure++;
                        statistics.ChatMessageImportFailure++;
					}

                    break;

                case MessageType.GoogleChatAttachment:
					if (success)
                    {
						statistics.ChatAttachmentExportSuccess++;
                        statistics.ChatAttachmentImportSuccess++;
					}
					else
					{
						statistics.ChatAttachmentExportFailure++;
                        statistics.ChatAttachmentImportFailure++;
					}

                    break;
            }
        }

		/// <summary>
		/// Fills every field before saving and keeps the caller's code even when an exception is
		/// passed. A null itemId gets a new GUID, while an empty string is kept as given.
		/// </summary>
		public static void SaveGenericResult(IUserStatistics statistics, ItemResult itemResult, string itemId, string userId, MessageType type, string details, Exception ex, int code)
		{
			if (itemId == null)
				itemResult.Id = Guid.NewGuid().ToString();
			else
				itemResult.Id = itemId; 
			
			itemResult.UserId = userId;
			itemResult.Code = code;
			
			// Without an exception, the reason comes from the code: 201 gives Already Exists, 200
			// Created, 501 Warning, 500 Failed, and any other code such as 400 gives an empty
			// reason.
			if (ex == null)
			{
                if (code == RESULT_SUCCESS_EXISTS)
                {
                    itemResult.Reason = STATUS_ALREADY_EXISTS;
                }
                else if (code == RESULT_SUCCESS)
                {
                    itemResult.Reason = ItemResult.STATUS_CREATED;
                }
                else if (code == RESULT_WARNING)
                {
                    itemResult.Reason = ItemResult.STATUS_WARNING;
                }
                else if (code == RESULT_FAILURE)
                {
                    itemResult.Reason = ItemResult.STATUS_FAILED;
				}
				else
                {
					itemResult.Reason = string.Empty;
                }
			}
			else
			{
				// Reason is set twice, so replacements run on the outer message alone and again on
				// the joined text. Only one level of inner exception is added: "Save failed" with
				// inner "Timeout" gives "Save failed Timeout", and deeper inner exceptions are
				// dropped.
				itemResult.Reason = ex.Message;

				if (ex.InnerException != null)
				{
					itemResult.Reason += " " + ex.InnerException.Message;
				}
			}

			// DetailedType is the enum name, so MessageType.Mail gives "Mail"; this string also
			// drives CompareTo ordering.
			itemResult.DetailedType = type.ToString();
			itemResult.Details = details;

			// Trace result
			ItemResultsHelper.TraceResult(itemResult);

			// Tracing happens before the save, so a result is traced even if Save throws; Save's
			// return value is discarded.
			itemResult.Save(true);
		}

		/// <summary>
		/// Takes the reason as text rather than an exception; a null id becomes "Unknown-" plus a
		/// GUID. Counters are raised before Save, unlike the Save* helpers, so the count stands
		/// even if the save throws, and no TraceResult call is made. Types without a case, such as
		/// Calendar, Other and GroupMember, raise no counter.
		/// </summary>
		public static void RecordItemExportFailure(Configuration configuration, string id, string userId, MessageType type, string ex, IUserStatistics stats, FailedItemRetry failedItemRetry = null)
		{
			// A null reason text is stored as an empty reason, Details is always empty, and the
			// code is fixed at 500, so Save uses the failure table.
			ItemResultExport ier = new ItemResultExport(configuration, userId)
			{
                Id = id ?? $"Unknown-{Guid.NewGuid().ToString()}",
                UserId = userId,
				DetailedType = type.ToString(),
				Code = RESULT_FAILURE,
				Reason = ex,
				Details = string.Empty,
                FailedItem = failedItemRetry
            };

			switch (type)
			{
				case MessageType.Appointment:
					stats.AppointmentExportFailure++;
					break;
				case MessageType.Contact:
					stats.ContactExportFailure++;
					break;
				case MessageType.Folder:
					stats.FolderExportFailure++;
					break;
				case MessageType.Group:
					stats.GroupExportFailure++;
					break;
				case MessageType.Mail:
					stats.EmailExportFailure++;
					break;
				case MessageType.Task:
					stats.TaskExportFailure++;
					break;
				case MessageType.Document:
					stats.DocumentExportFailure++;
					break;
                case MessageType.GoogleChatAttachment:
					stats.ChatAttachmentExportFailure++;
					break;
                case MessageType.DocumentFolder:
                    stats.DocumentFolderExportFailure++;
                    break;
                case MessageType.LinkParser:
                    stats.LinkParserExportFailure++;
                    break;
                case MessageType.Note:
                    stats.NoteExportFailure++;
                    break;
            }

			ier.Save(true);
		}

		/// <summary>
		/// Export is 0, the default value of m_type, so instances built without an operation use
		/// the export tables in Save.
		/// </summary>
		public enum OperationType
		{
			Export = 0,
			Import = 1
		}
    }
}
