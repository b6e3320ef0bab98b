/*
 * Builds one exported message from an item's XML fragment: InitializeMessage classifies it as an
 * appointment, an email or unknown and creates the matching message object, and
 * ValidateAppointment then downloads and parses the event's iCalendar data into that object.
 * InitializeMessage must run first, since validation fills in the object it creates.
 */
using System;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Scalix;
using NLog;

internal sealed partial class ScalixMessageExporter2 : ScalixMessageExporter
{
	private CalendarKind folderType;

	private DateTime itemDate;

	private static Logger logger;

	static ScalixMessageExporter2()
	{
		logger = LogManager.GetLogger(StringTable.GetString(1591297624));
	}

	/// <summary>
	/// folder is the containing folder's source id; it becomes the email folder name or the
	/// calendar name.
	/// </summary>
	public ScalixMessageExporter2(Configuration configuration, string xml, UserConfiguration user, string folder, CalendarKind folderType, WebRequestHelper webRequestHelper)
		: base(configuration, webRequestHelper, user.ImportName)
	{
		responseXml = xml;
		_user = user;
		_userId = user.ImportName;
		_folderName = folder;
		this.folderType = folderType;
	}

	public void InitializeMessage()
	{
		ParseExportInfo();
		// The token must parse as a date; otherwise an exception is thrown before any message type
		// is set.
		if (!DateTime.TryParse(contentToken, out itemDate))
		{
			throw new ScalixExporterException(StringTable.GetString(1591297457));
		}
		if (folderUri.Equals(StringTable.GetString(1591297521)))
		{
			base.MessageType = MessageType.Appointment;
			base.AppointmentMessage = new InternalAppointment(_configuration, _userId);
			base.AppointmentMessage.Id = itemIdentifier;
			base.AppointmentMessage.MessageId = itemIdentifier;
			base.AppointmentMessage.UserId = _userId;
			_messageId = itemIdentifier;
		}
		else if (folderUri.Equals(StringTable.GetString(1591297515)) || folderUri.Equals(StringTable.GetString(1591297498)) || folderUri.Equals(StringTable.GetString(1591297328)) || folderUri.Equals(StringTable.GetString(1591297302)))
		{
			base.MessageType = MessageType.Email;
			base.EmailMessage = MailMessageFactory.Create(_configuration, _userId);
			// IsSent and IsInbox come from the folder kind passed in, not from the item itself.
			base.EmailMessage.IsRead = ownerAddress.Equals(StringTable.GetString(1591297280), StringComparison.InvariantCultureIgnoreCase);
			base.EmailMessage.IsSent = folderType == CalendarKind.SentItems;
			base.EmailMessage.IsInbox = folderType == CalendarKind.InboxMail;
			base.EmailMessage.UserId = _userId;
			base.EmailMessage.Id = itemIdentifier;
			base.EmailMessage.MessageId = itemIdentifier;
			_messageId = itemIdentifier;
			// Sent mail and the folder whose name equals the table entry ParseFolder treats as the
			// inbox source id get no folder name; other names have a fixed substring removed.
			if (!base.EmailMessage.IsSent && !_folderName.Equals(StringTable.GetString(1591297795)))
			{
				base.EmailMessage.FolderName = _folderName.Replace(StringTable.GetString(1591297399), string.Empty);
			}
		}
		else
		{
			base.MessageType = MessageType.Unknown;
		}
		logger.Debug<string, string>(StringTable.GetString(1591297407), _messageId, folderUri);
	}

	public bool ValidateEmail(IUserStatistics currentUserStats)
	{
		return ValidateEmail(currentUserStats, 0);
	}

	public bool ValidateAppointment()
	{
		return ValidateAppointment(0);
	}

	/// <summary>
	/// Downloads retry recursively: a failure at counts 0 to 4 retries with the count plus one, and
	/// a failure at 5 rethrows, so at most six downloads are tried.
	/// </summary>
	private bool ValidateAppointment(int retryCount)
	{
		logger.Debug<string>(StringTable.GetString(1591296581), _messageId);
		string iCalContent = null;
		try
		{
			iCalContent = DownloadItem(StringTable.GetString(1591296403));
			logger.Debug(StringTable.GetString(1591296399) + iCalContent + StringTable.GetString(1591296399));
		}
		catch (Exception ex)
		{
			if (retryCount > 4)
			{
				logger.Warn<string, string>(StringTable.GetString(1591296500), _messageId, ex.Message);
				throw;
			}
			logger.Warn<string, string>(StringTable.GetString(1591296276), _messageId, ex.Message);
			return ValidateAppointment(retryCount + 1);
		}
		try
		{
			// Main-calendar events go to the shared main-calendar name, others to the folder's own
			// name.
			base.AppointmentMessage.CalendarName = (folderType.Equals(CalendarKind.CalendarMain) ? InternalCalendar.MAIN_CALENDAR : _folderName);
			// Returns false without an exception when the iCalendar text does not parse or the
			// start date falls outside the configured range.
			if (!new ICalParser(_configuration, _user, base.AppointmentMessage, _messageId).ParseICalEvent(iCalContent))
			{
				return false;
			}
			if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, _messageId, base.AppointmentMessage.Title, base.AppointmentMessage.RecurranceRule, base.AppointmentMessage.StartDate))
			{
				return false;
			}
			// The user owns the event when it has no sender or the sender matches the export name,
			// ignoring case.
			base.AppointmentMessage.IsOwner = (string.IsNullOrEmpty(base.AppointmentMessage.FromAddress) || base.AppointmentMessage.FromAddress.Equals(_user.ExportName, StringComparison.OrdinalIgnoreCase));
			return true;
		}
		catch (Exception ex)
		{
			logger.Warn<string, string>(StringTable.GetString(1591296500), _messageId, ex.Message);
			throw;
		}
	}
}
