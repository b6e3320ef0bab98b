/*
 * Turns one Google Calendar event and its exception instances into an internal appointment record
 * for migration. ExportAppointment filters by start date, builds the record through
 * GoogleAppointment.ImportEvent, and then handles the exceptions in one of two ways. In
 * deprovisioning mode each exception becomes its own child record; otherwise AddRecurrence folds
 * them into the recurrence rule text. Attachments are added last. The record is held in
 * _appointmentMessage, which AddRecurrence and AddAttachmentFromResource write into, so
 * ExportAppointment must set it before either runs.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Export;
using Google.Apis.Calendar.v3.Data;
using NLog;

internal sealed partial class GoogleAppointmentExporter : ItemExporterBase, IDisposable
{
	/// <summary>
	/// The user id cached here is the same ImportName passed to the base constructor.
	/// </summary>
	public GoogleAppointmentExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType, DateTime startTime) : base(configuration, user.ImportName)
	{
		this._messageId = messageId;
		this._messageType = messageType;
		this._user = user;
		this._userId = this._user.ImportName;
		this._startTime = startTime;
	}

	private static readonly Logger logger = LogManager.GetLogger("GMailItemExporter");

	/// <summary>
	/// Declared with new, so it hides rather than overrides the base Dispose and only forwards to
	/// it.
	/// </summary>
	public new void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Returns false when the event falls outside the configured date range or has no Start, and
	/// true once the record is built. On a general failure it calls itself with retries raised by
	/// one, and rethrows once retries exceeds 4, so a first call with 0 makes up to six attempts.
	/// Oversized attachments are rethrown at once, without a retry.
	/// </summary>
	public bool ExportAppointment(Event e, List<Event> exceptions, string calName, string sourceId, bool convertMessage, string cmType, int retries, GoogleDriveDownloadService downloadService)
	{
		try
		{
			var subject = string.IsNullOrEmpty(e.Summary) ? string.Empty : e.Summary;
			var location = GoogleAppointment.BuildRecurrenceRule(e);
			var dtStart = GoogleAppointmentDateParser.ParseStartDate(e);
			if (!AppointmentFilter.CheckAppointmentDateIsInRange(this._configuration, this._messageId, subject, location, dtStart))
				return false;
			var impUser = GoogleAddressUtil.GetEmail(this._user, this._configuration, MelveVia.Migrate.Migration.Core.Enums.Direction.Export);
			logger.Debug("Processing appointment message with ID: {MessageId}", this._messageId);

			if (e.Start == null)
			{
				logger.Debug("Event has no Start component, skipping: {MessageId}", this._messageId);
				return false;
			}

			this._appointmentMessage = GoogleAppointment.ImportEvent(this._configuration, e, this._messageId, this._userId, calName, impUser, cmType, sourceId);
			this._appointmentMessage.IsOwner = ItemExporterBase.IsAppointmentOwner(this._appointmentMessage.FromAddress, impUser);
			this._appointmentMessage.EventType = e.EventType ?? string.Empty;
			if (this._configuration.IsDeprovisioningMode)
			{
				// Each exception id gets the user appended and then the calendar name; for ex.Id
				// "abc", user "u1" and calendar "Work", LegacyId is "abc_u1" and Id is
				// "abc_u1/Work".
				foreach (var ex in exceptions)
				{
					var id = ex.Id + "_" + this._userId;
					var locationId = id + "/" + calName;
					var intAppt = new InternalAppointment(this._configuration, this._userId)
					{
						CalendarName = calName,
						UserId = this._userId,
						Id = locationId,
						MessageId = ex.Id,
						LegacyId = id,
						Accepted = "confirmed".Equals(ex.Status),
						CalendarSourceId = sourceId
					};
					// A cancelled instance keeps only this bare record, flagged as deleted. Any
					// other status replaces it with a full import, so the initializer values above
					// are dropped in that branch.
					if ("cancelled".Equals(ex.Status))
					{
						intAppt.IsDeleted = true;
					}
					else
					{
						intAppt = GoogleAppointment.ImportEvent(this._configuration, ex, locationId, this._userId, calName, impUser, id, sourceId);
						intAppt.IsOwner = ItemExporterBase.IsAppointmentOwner(intAppt.FromAddress, impUser);
						intAppt.EventType = ex.EventType;
						if (ex.Attachments != null && ex.Attachments.Count > 0)
						{
							foreach (var exAt in ex.Attachments)
							{
								var exItemAtt = new ItemAttachment()
								{
									FileName = exAt.Title,
									FileUrl = exAt.FileUrl,
									Id = exAt.FileId
								};
								intAppt.Attachments.Add(exItemAtt);
							}
						}
					}

					// Set on both branches so every child record points back to the occurrence it
					// replaces.
					intAppt.OriginalStartTimeDate = ex.OriginalStartTime?.Date;
					intAppt.OriginalStartTimeDateTimeRaw = ex.OriginalStartTime?.DateTimeRaw;
					intAppt.OriginalStartTimeTimeZone = ex.OriginalStartTime?.TimeZone;

					this._appointmentMessage.EventExceptions.Add(intAppt);
				}

			} else
			{
				this.AddRecurrence(exceptions);
			}

			this.AddAttachments(e, downloadService);

			logger.Debug("Appointment processed: {AppointmentMessageId}", this._appointmentMessage.Id);
			return true;
		}
		catch (AttachmentSizeExceededException exs)
		{
			logger.Warn("Unexpected exception processing appointment with ID: {MessageId}. Message is: {NexMessage}.", this._messageId, exs.Message);
			throw;
		}
		catch (Exception ex)
		{
			if (retries > 4)
			{
				logger.Warn("Unexpected exception processing appointment with ID: {MessageId}. Message is: {ExMessage}", this._messageId, ex.Message);
				throw;
			} else
			{
				logger.Warn("Unexpected exception processing appointment with ID: {MessageId}. Message is: {ExMessage}. Export will be retried.", this._messageId, ex.Message);
				// Retries reuse the same download service.
				return this.ExportAppointment(e, exceptions, calName, sourceId, convertMessage, cmType, retries + 1, downloadService);
			}
		}
	}

	private long AddAttachmentFromResource(GoogleDriveDownloadService service, EventAttachment attachment)
	{
		// Stays 0 until the copy finishes; any failure is rethrown as GoogleExporterException, so
		// a size is returned only on success.
		var size = 0L;
		try
		{
			logger.Debug("Attempting to get attachment from ID: {AttachmentFileId} - {AttachmentTitle}", attachment.FileId, attachment.Title);

			using var source = service.CreateSourceStream(null);
			var document = new InternalDocument(this._configuration, this._userId, null)
			{
				OriginalLocation = attachment.FileId,
				MimeType = attachment.MimeType,
				Id = attachment.FileId,
				Title = attachment.Title
			};
			using var stream = source.Stream(document, 0L, 0L);

			// The whole attachment is buffered in memory so its byte length is known and the
			// content can be stored as an array.
			using var ms = new System.IO.MemoryStream();
			stream.CopyTo(ms);

			var content = ms.ToArray();
			size = ms.Length;

			this._appointmentMessage.Attachments.Add(new ItemAttachment
			{
				Content = content,
				FileName = document.Title,
				IsInline = false,
				MessageType = MessageType.AppointmentAttachment
			});
		}
		catch (Exception ex)
		{
			var mess = "Unable to add attachment from attachment with ID: " + attachment.FileId + ". " + ex.Message;
			logger.Warn(mess);
			throw new GoogleExporterException(mess);
		}

		return size;
	}

	private void AddRecurrence(List<Event> exceptions)
	{
		// Null or empty lists, and an empty built exception text, leave the rule unchanged.
		if (exceptions == null || exceptions.Count <= 0) return;
		logger.Debug("AddRecurrence called with {Count} exceptions", exceptions.Count);
		var exceptionBuilder = GoogleExceptionPairBuilder.Build(exceptions);
		if (exceptionBuilder.Length <= 0) return;
		// A trailing newline makes the exception lines start on their own line; for the rule
		// "RRULE:FREQ=DAILY" the result is that rule, a newline, then the built text.
		if (!this._appointmentMessage.RecurranceRule.EndsWith(Environment.NewLine))
			this._appointmentMessage.RecurranceRule = this._appointmentMessage.RecurranceRule + Environment.NewLine;
		this._appointmentMessage.RecurranceRule = this._appointmentMessage.RecurranceRule + exceptionBuilder;
	}
}
