/*
 * Exports one calendar item as an appointment, either the master item with all its events or, for
 * a non-zero exception number, the item alone. Migrate must run first, because it stores the
 * service and creates the appointment that TryReport fills. For the master, FetchCalendarItems
 * gets the iCal text from a MIME part when the SOAP reply shows one, and from a plain text
 * download otherwise. ParseZimbraRepeatingAppointments then splits that text into one ZimbraItem
 * per event. TryReport parses the first event into the appointment through SetOwner, which also
 * copies in the attachments found in the MIME part, and folds the exception rules of the later
 * events into the recurrence rule, flagging a conflict that HasRecurrenceConflict reports.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using NLog;

internal sealed class ZimbraCalendarExporter : ZimbraItemExporterBase, IMigrationStep
{
	private ZimbraService _zimbraService;
	private List<ItemAttachment> _itemAttachments;
	private List<ZimbraItem> _zimbraItems;
	private ZimbraUser _zimbraUser;
	/// <summary>
	/// Zero selects the master export in TryReport. Any other value exports Item alone and is
	/// appended to the appointment's CommonId after a fixed separator.
	/// </summary>
	private readonly int _repeatingExceptionNumberExporting;
	/// <summary>
	/// Set when the calendar text holds more than one event but the first gives no recurrence rule.
	/// HasRecurrenceConflict reports it, and TryReport returns false in that case.
	/// </summary>
	private bool _missesRepeatingRecurrenceFile;

	public ZimbraCalendarExporter(Configuration configuration, ZimbraItem item, ZimbraUser zimbraUser, UserConfiguration user, ZimbraFolder zimbrafolder, ZimbraRestClient client, int repeatingExceptionNumberExporting) : base(configuration, item, user, zimbrafolder, client)
	{
		this._zimbraUser = zimbraUser;
		this._repeatingExceptionNumberExporting = repeatingExceptionNumberExporting;
	}

	private static readonly Logger Logger = LogManager.GetLogger(ResourceStrings.aqt(844191777));

	internal List<ZimbraItem> GetItems()
	{
		return this._zimbraItems;
	}

	internal void SetItems(List<ZimbraItem> value)
	{
		this._zimbraItems = value;
	}

	public bool HasRecurrenceConflict()
	{
		return this._missesRepeatingRecurrenceFile;
	}

	/// <summary>
	/// Must precede TryReport, since FetchCalendarItems calls the service stored here and every
	/// later step writes into the appointment created here.
	/// </summary>
	public void Migrate(ZimbraService zimbraService, string messageId)
	{
		this._zimbraService = zimbraService;
		base.MessageType = MessageType.Appointment;
		base.AppointmentMessage = new InternalAppointment(this._configuration, this._userId);
		base.AppointmentMessage.Id = messageId;
		base.AppointmentMessage.MessageId = messageId;
		base.AppointmentMessage.UserId = this._userId;
		this._messageId = messageId;
	}

	public bool TryReport(IUserStatistics userStatistics)
	{
		ZimbraCalendarExporter.Logger.Debug(ResourceStrings.aqt(844191809), this._messageId);
		base.AppointmentMessage.CalendarName = (this.Folder.FolderType.Equals(BasicFolderType.CalendarUserCalendar) ? InternalCalendar.MAIN_CALENDAR : this.Folder.Name);
		bool result;
		try
		{
			if (this._repeatingExceptionNumberExporting == 0)
			{
				this._zimbraItems = this.FetchCalendarItems();
				// The first event fills the shared appointment. Later events are parsed into
				// throwaway appointments only to extract their exception rules.
				bool isFirstEvent = true;
				foreach (ZimbraItem zimbraItem in this._zimbraItems)
				{
					ICalParser iCalParser = new ICalParser(this._configuration, this._user, isFirstEvent ? base.AppointmentMessage : new InternalAppointment(this._configuration, this._userId), this._messageId);
					if (!isFirstEvent)
					{
						string exceptionRules = iCalParser.ParseRecurrenceExceptions(zimbraItem.Content);
						if (!string.IsNullOrEmpty(exceptionRules))
						{
							InternalAppointment appointmentMessage = base.AppointmentMessage;
							// Rules are concatenated as returned, with no separator added here, so
							// each event's text lands right after the previous one.
							appointmentMessage.RecurranceRule = appointmentMessage.RecurranceRule + exceptionRules;
						}
					}
					else
					{
						if (!this.SetOwner(iCalParser, zimbraItem.Content))
						{
							return false;
						}
						// Checked after the first event has been parsed, because several events
						// with no base rule cannot be joined into one recurring appointment.
						if (this._zimbraItems.Count > 1 && string.IsNullOrEmpty(base.AppointmentMessage.RecurranceRule))
						{
							this._missesRepeatingRecurrenceFile = true;
							return false;
						}
					}
					isFirstEvent = false;
				}
				// If no events were returned, the loop never runs and the result is true.
				result = true;
			}
			else
			{
				bool ownerSet = this.SetOwner(new ICalParser(this._configuration, this._user, base.AppointmentMessage, this._messageId), this.Item.Content);
				InternalAppointment appointmentMessage2 = base.AppointmentMessage;
				// For example, exception number 3 gives the existing CommonId, the fixed separator
				// and then "3", which keeps each exception distinct from the master.
				appointmentMessage2.CommonId = appointmentMessage2.CommonId + ResourceStrings.aqt(844191850) + this._repeatingExceptionNumberExporting.ToString();
				result = ownerSet;
			}
		}
		catch (Exception ex)
		{
			ZimbraCalendarExporter.Logger.Warn(ResourceStrings.aqt(844192146), this._messageId, ex.Message);
			// Logged with the message id, then rethrown so the caller sees the failure.
			throw;
		}
		return result;
	}

	/// <summary>
	/// Returns false when the event cannot be parsed or its date falls outside the configured
	/// range. In both cases no attachments are added and IsOwner is not set here.
	/// </summary>
	private bool SetOwner(ICalParser parser, string calendarContent)
	{
		bool result;
		if (!parser.ParseICalEvent(calendarContent))
		{
			result = false;
		}
		else
		{
			if (!AppointmentFilter.CheckAppointmentDateIsInRange(this._configuration, base.AppointmentMessage))
			{
				result = false;
			}
			else
			{
				if (this._itemAttachments != null)
				{
					foreach (ItemAttachment itemAttachment in this._itemAttachments)
					{
						base.AppointmentMessage.Attachments.Add(itemAttachment);
					}
				}
				// The user counts as owner when there is no sender, when the lower-cased sender is
				// among the user's mail addresses as stored, or when it matches the export user
				// name ignoring case.
				base.AppointmentMessage.IsOwner = (string.IsNullOrEmpty(base.AppointmentMessage.FromAddress) || this._zimbraUser.MailAddresses.Contains(base.AppointmentMessage.FromAddress.ToLowerInvariant()) || this._zimbraUser.ExportUserName.Equals(base.AppointmentMessage.FromAddress, StringComparison.OrdinalIgnoreCase));
				result = true;
			}
		}
		return result;
	}

	public List<ZimbraItem> FetchCalendarItems()
	{
		string calendarContent = null;
		bool hasMimePart = false;
		try
		{
			// Only the existence of a matching element matters, so the loop stops at the first
			// one.
			foreach (XElement xelement in XDocument.Parse(this._zimbraService.RequestSoapWithId(ZimbraSoap.GetSoapUrl(this._configuration, this._configuration.ZimbraServerAddress), this.Item.Id)).Descendants(ZimbraFolder.ZimbraXmlNamespace + ResourceStrings.aqt(844192245)))
			{
				hasMimePart = true;
				break;
			}
		}
		catch (Exception ex)
		{
			// A failed SOAP request is only logged. The method then falls through to the text
			// download.
			ZimbraCalendarExporter.Logger.Warn(string.Concat(new string[]
			{
				ResourceStrings.aqt(844192252),
				this._messageId,
				ResourceStrings.aqt(844192056),
				ex.Message,
				ResourceStrings.aqt(844192087)
			}));
		}
		if (hasMimePart)
		{
			try
			{
				// Part 1 is downloaded. Empty appointment content raises an exception, which the
				// catch below turns into a warning so the text download is tried.
				Chilkat.Mime mimeObject = MimeUtils.GetMimeObject(this.DownloadMimePart(1));
				calendarContent = MimeUtils.GetAppointmentContent(mimeObject);
				if (string.IsNullOrEmpty(calendarContent))
				{
					throw new ZimbraExporterException(ResourceStrings.aqt(844192099));
				}
				ZimbraCalendarExporter.Logger.Trace(ResourceStrings.aqt(844192445), Environment.NewLine, calendarContent);
				// Kept for SetOwner, which copies them into the appointment.
				this._itemAttachments = MimeUtils.GetAttachments(mimeObject);
			}
			catch (Exception ex)
			{
				ZimbraCalendarExporter.Logger.Warn(ResourceStrings.aqt(844192463), this._messageId, ex.Message);
			}
		}
		if (string.IsNullOrEmpty(calendarContent))
		{
			try
			{
				// Unlike the earlier steps, a failure here is rethrown, since no other source is
				// left.
				calendarContent = this.DownloadText(null);
				ZimbraCalendarExporter.Logger.Trace(ResourceStrings.aqt(844192445), Environment.NewLine, calendarContent);
			}
			catch (Exception ex)
			{
				ZimbraCalendarExporter.Logger.Warn(ResourceStrings.aqt(844192146), this._messageId, ex.Message);
				throw;
			}
		}
		if (string.IsNullOrEmpty(calendarContent))
		{
			throw new ZimbraExporterException(ResourceStrings.aqt(844192375));
		}
		return this.ParseZimbraRepeatingAppointments(calendarContent);
	}

	/// <summary>
	/// For example, three events in an item with Id "42" give three copies of its metadata. Their
	/// Ids are "42", a fixed separator and then 1, 2 or 3, and each copy holds one event's text.
	/// </summary>
	private List<ZimbraItem> ParseZimbraRepeatingAppointments(string content)
	{
		ICalParser iCalParser = new ICalParser();
		List<ZimbraItem> zimbraItems = new List<ZimbraItem>();
		List<ICalEvent> icalEvents = iCalParser.ParseICalEvents(content);
		string idSuffix = string.Empty;
		int nextEventNumber = 1;
		foreach (ICalEvent icalEvent in icalEvents)
		{
			string suffixPrefix = ResourceStrings.aqt(844192671);
			int eventNumber = nextEventNumber++;
			idSuffix = suffixPrefix + eventNumber.ToString();
			zimbraItems.Add(new ZimbraItem
			{
				Date = this.Item.Date,
				Id = this.Item.Id + idSuffix,
				IsRead = this.Item.IsRead,
				MessageType = this.Item.MessageType,
				Subject = this.Item.Subject,
				Tags = this.Item.Tags,
				Uid = this.Item.Uid,
				Content = icalEvent.Content
			});
		}
		return zimbraItems;
	}

	/// <summary>
	/// These interface members delegate to the base exporter's bookkeeping and saving.
	/// </summary>
	bool IMigrationStep.CanHandle(string messageId)
	{
		return base.ItemHasBeenProcessed(messageId);
	}

	bool IMigrationStep.Verify(bool discover, IDbAccess db)
	{
		return base.Save(discover, db);
	}

	string IMigrationStep.GetName()
	{
		return base.GetItemDetails();
	}

	long IMigrationStep.GetOriginalSize()
	{
		return base.OriginalSize;
	}

	string IMigrationStep.GetMessageId()
	{
		return base.MessageId;
	}
}
