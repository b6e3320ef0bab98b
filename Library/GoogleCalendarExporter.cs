/*
 * Exports a Google user's calendars, or a resource calendar, as appointment records for migration.
 * The constructor picks the Google account to act as and builds a Calendar client, plus a Drive
 * downloader when attachment migration is on. ProcessCalendars first pages through the calendar
 * list, keeps the primary calendar and secondary calendars owned by the acting user, and saves an
 * InternalCalendar record for each calendar it will export. It then pages every selected
 * calendar's events into memory and exports them in parallel through GoogleAppointmentExporter. A
 * lock-guarded set of keys, passed in by the caller, stops a key being exported twice, and a
 * second lock serialises statistics updates.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Event = Google.Apis.Calendar.v3.Data.Event;

/// <summary>
/// Instances hold per-user state in fields and share the caller's migrated-key set, so each user
/// gets its own exporter.
/// </summary>
internal sealed class GoogleCalendarExporter : IGoogleCalendarExporter
{
	static readonly NLog.Logger _logger = LogManager.GetLogger("GoogleCalendarV3Exporter");
	readonly string _importingUser;
	readonly UserConfiguration _userConfiguration;
	readonly string _userId;
	readonly CalendarService _calendarService;
	/// <summary>
	/// Guards the statistics counters and the saving of already-migrated results, which run on
	/// several Parallel.ForEach threads at once.
	/// </summary>
	readonly object _resultLock = new();
	/// <summary>
	/// Guards _migratedEvents, so that checking and adding a key is one step across threads.
	/// </summary>
	readonly object _lock = new();
	/// <summary>
	/// Holds the same set object the caller passed in, so keys added here are visible to the
	/// caller. Keys look like "{eventId}_{userId}/{calendarName}".
	/// </summary>
	readonly HybridSet<string> _migratedEvents;
	readonly Configuration _configuration;
	/// <summary>
	/// Stays null unless appointment attachments are to be migrated; it is handed to every
	/// ExportAppointment call.
	/// </summary>
	readonly GoogleDriveDownloadService? _attachment;

	public GoogleCalendarExporter(Configuration configuration, UserConfiguration userConfiguration, ref HybridSet<string> migratedEvents)
	{
		_configuration = configuration;
		_userConfiguration = userConfiguration;
		_userId = _userConfiguration.ImportName;
		_migratedEvents = migratedEvents;
		// Mailbox users act as their own Google address; any other object type acts through the
		// export admin account.
		_importingUser = _userConfiguration.ObjectType.Equals(UserType.Mailbox) ? GoogleAddressUtil.GetEmail(userConfiguration, _configuration, MelveVia.Migrate.Migration.Core.Enums.Direction.Export) : _configuration.GoogleExportAdminName;
		var serviceFactory = new GoogleServiceFactory(_configuration);
		_calendarService = serviceFactory.Calendar(_importingUser, true);
		if (_configuration.MigrateGoogleApointmentAttachments)
		{
			var driveService = serviceFactory.Drive(_importingUser, true);
			_attachment = new GoogleDriveDownloadService(_configuration, driveService, userConfiguration, _userId, _importingUser, true);
		}
	}
	/// <summary>
	/// Reads the calendar whose id is the acting account's address, which is that account's primary
	/// calendar.
	/// </summary>
	public string GetMainCalendarTimezone()
	{
		return _calendarService.Calendars.Get(_importingUser).ExecuteWithRetry(_configuration).TimeZone;
	}
	/// <summary>
	/// Keys from GetCalendarsAndSetInternalCalendars must run before any appointments are read,
	/// because that call also saves the calendar records the appointments refer to.
	/// </summary>
	public void ProcessCalendars(IUserStatistics stats)
	{
		_logger.Debug("Processing Appointments");
		stats.UpdateStatus("Processing calendar (resolving calendars)", MigrationState.InProgress);
		_logger.Debug("Getting calendar names and information");
		var calendars = GetCalendarsAndSetInternalCalendars();
		_logger.Debug("Processing {CalendarsKeysCount} calendars", calendars.Keys.Count);
		foreach (var key in calendars.Keys)
		{
			_logger.Debug("Calendar details: {CalendarName}, {Name}", key, JsonConvert.SerializeObject(calendars[key]));
		}
		// Must match the key GetCalendarsAndSetInternalCalendars gives the primary calendar, or no
		// calendar would be treated as primary.
		var mainCalendarName = InternalCalendar.MAIN_CALENDAR;
		if (_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleCalendarName))
		{
			mainCalendarName = _configuration.Deprovisioning.GoogleCalendarName;
			_logger.Debug("Deprovisioning mode: primary calendar will be exporting as '{MainCalendarId}'", mainCalendarName);
		}
		foreach (var calendarName in calendars.Keys)
		{
			var exportCalendarName = $"{calendars[calendarName].Id}_{_userId}";
			var isPrimary = calendarName.Equals(mainCalendarName);
			// Secondary calendars are exported only when MigrateAllCalendars is set.
			if (isPrimary || _configuration.MigrateAllCalendars)
			{
				stats.UpdateStatus($"Processing calendar '{(isPrimary ? "Primary" : calendarName)}'", MigrationState.InProgress);
				_logger.Debug("Processing calendar: {IsPrimary}", isPrimary? "Primary": calendarName);
				ProcessAppointments(stats, calendars[calendarName].Id, calendarName, exportCalendarName, isPrimary);
			}
		}
	}
	/// <summary>
	/// Looks up the resource through the export admin account. It saves one calendar record under
	/// the main-calendar name, then exports the events as the primary calendar.
	/// </summary>
	public void ProcessResourceCalendar(IUserStatistics stats)
	{
		//we only export primary as the name with a resource calendar as the calendar has no name and cannot be
		//selected
		_logger.Debug("Getting resource calendar appointments");
		GoogleCalendarResourceService userResourceService = new GoogleCalendarResourceService(_configuration, _configuration.GoogleExportAdminName, true);
		var emailAddress = userResourceService.ResolveResourceEmail(_userConfiguration.ExportName);
		if (emailAddress == null)
		{
			_logger.Warn("Resource email address is null");
			// Stops the resource export before any calendar record is saved.
			throw new GoogleImporterException("Resource email address not found (does the resource exist?), unable to process");
		}
		var internalCalendar = new InternalCalendar(_configuration, _userId);
		internalCalendar.Id = $"{emailAddress}_{_userId}";
		internalCalendar.UserId = _userId;
		internalCalendar.Name = InternalCalendar.MAIN_CALENDAR;
		internalCalendar.Save();
		// The export calendar name is empty here, unlike the "{id}_{user}" form used for mailbox
		// calendars.
		ProcessAppointments(stats, emailAddress, InternalCalendar.MAIN_CALENDAR, string.Empty, true);
	}
	/// <summary>
	/// Loads every page of events into memory first. This is needed because picking orphan
	/// instances and grouping instances under their series both need the full list.
	/// </summary>
	void ProcessAppointments(IUserStatistics stats, string calendarId, string calendarName, string exportCalendarName, bool isPrimary)
	{
		var allEvents = new List<Event>();
		var request = _calendarService.Events.List(calendarId);
		// Asks for default, focus-time and from-Gmail events. Deprovisioning mode narrows this to
		// default events only.
		request.EventTypesList = new Repeatable<Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum>(new List<Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum>() { Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum.Default, Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum.FocusTime, Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum.FromGmail});
		if (_configuration.IsDeprovisioningMode)
		{
			request.EventTypesList = new Repeatable<Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum>(new List<Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum>() { Google.Apis.Calendar.v3.EventsResource.ListRequest.EventTypesEnum.Default });
		}
		// Widens the configured date window by one day at each end.
		request.TimeMinDateTimeOffset = _configuration.AppointmentsFromDate.AddDays(-1);
		request.TimeMaxDateTimeOffset = _configuration.AppointmentsToDate.AddDays(1);
		do
		{
			var response = request.ExecuteWithRetry(_configuration);
			// A null response ends paging and keeps the events gathered so far.
			if(response is not null)
			{
				request.PageToken = response.NextPageToken;
				if(response.Items is not null && response.Items.Any())
				{
					foreach(var item in response.Items)
					{
						allEvents.Add(item);
					}
				}
			}
			else
			{
				request.PageToken = null;
			}
		} while(!string.IsNullOrEmpty(request.PageToken)); //exit when the request returns no next page token
		// Marks an instance whose parent series is not among the fetched events. Each call scans
		// the whole list, so cost grows with the square of the event count.
		bool IsOrphanRecurringInstance(Event appointment) => appointment.RecurringEventId != null && !allEvents.Any(x => x.Id == appointment.RecurringEventId);
		// Top-level events, meaning single events and series masters, go into the work list.
		// Orphan instances are then added so that they are exported on their own.
		var results = allEvents.Where(x => string.IsNullOrEmpty(x.RecurringEventId)).ToList();
		{
			var recurringEvents = allEvents.Where(IsOrphanRecurringInstance).ToList();
			results.AddRange(recurringEvents);
			// Groups instances by parent series id. A master finds its instances by its own Id; an
			// event with no group gets an empty list.
			var recurringInstances = allEvents.Where(x => x.RecurringEventId != null).GroupBy(doc => doc.RecurringEventId).ToDictionary(x => x.Key, x => x.ToList());
			// GoogleExportThreadCount must be -1 (no limit) or positive, because ParallelOptions
			// throws on zero.
			var options = new ParallelOptions { MaxDegreeOfParallelism = _configuration.GoogleExportThreadCount };
			Parallel.ForEach(results, options, (appointment) =>
				{
					// Cancelled items in the work list are dropped without any result or
					// statistics entry.
					if ("cancelled".Equals(appointment.Status))
					{
						return;
					}
					List<Event>? instances;
					recurringInstances.TryGetValue(appointment.Id, out instances);
					ProcessIndividualAppointment(appointment, instances ?? new List<Event>(), calendarName, exportCalendarName, isPrimary, stats);
				});
		}
	}
	/// <summary>
	/// Checks are made in a fixed order: migration history, then the shared in-memory key set, then
	/// the exporter's own processed check. Only an item that passes all three is exported.
	/// </summary>
	void ProcessIndividualAppointment(Event appointment, List<Event> recurringInstances, String calendarName, String exportCalendarName, bool isPrimary, IUserStatistics stats)
	{
		var now = DateTime.Now;
		_logger.Debug("Processing individual appointment");
		var appointmentResult = new ItemResultExport(_configuration, _userId)
		{
			UserId = _userId
		};
		string? key = null;
		try
		{
			if (appointment.Summary != null)
			{
				appointmentResult.Details = $"Title: {appointment.Summary}";
			}
			appointmentResult.DetailedType = MessageType.Appointment.ToString();
			// For example, event "e1", user "u1" and calendar "Main" give key "e1_u1/Main", so one
			// event in two calendars yields two keys.
			var eventId = $"{appointment.Id}_{_userId}";
			key = $"{eventId}/{calendarName}";
			appointmentResult.Id = key;
			_logger.Debug("Message ID is: {MessageId}", key);
			// A history hit records an already-migrated result and returns before the key is added
			// to the shared set.
			if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration,_userId, key))
			{
				_logger.Debug("Item with id '{MessageId}' has already been migrated, skipping", key);
				lock (_resultLock)
				{
					ItemResult.SaveAlreadyMigratedResult(_configuration,stats, key, _userId, MessageType.Appointment, true);
				}
				return;
			}
			lock (_lock)
			{
				// Add returns false when another thread or an earlier call already claimed this
				// key, so only one export runs per key.
				if (!_migratedEvents.Add(key)) //processed already - return
				{
					return;
				}
			}
			using(var ir = new GoogleAppointmentExporter(_configuration,_userConfiguration,key,MessageType.Appointment, now))
			{
				if (!ir.ItemHasBeenProcessed(_userId))
				{
					// A false return leaves without saving appointmentResult or counting a
					// success.
					if (ir.ExportAppointment(
					            appointment,
					            recurringInstances,
					            calendarName,
					            exportCalendarName,
					            isPrimary,
					            eventId,
					            0,
					            _attachment))
					{
						ir.Save();
					}
					else
					{
						return; //issue occurred and has been logged by the item record save
					}
				}
				else
				{
					//appointment skipped as it already exists in the ItemResult file
					appointmentResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
					appointmentResult.Reason = "Appointment already exists";
				}
				// Reached both after a new export and when the item already exists, so both cases
				// count as a success.
				appointmentResult.Save();
				lock (_resultLock)
				{
					stats.AppointmentExportSuccess++;
				}
			}
		}
		catch (Exception e)
		{
			// Counted before the error record is saved. The key is still null if the failure
			// happened before it was built.
			lock (_resultLock)
			{
				stats.AppointmentExportFailure++;
			}
			ItemExporterBase.SaveItemError(appointmentResult,key, MessageType.Appointment, e);
		}
	}
	/// <summary>
	/// Returns calendar display name mapped to calendar-list entry, holding only the calendars the
	/// caller may export. Saving InternalCalendar records here is a side effect the export relies
	/// on.
	/// </summary>
	Dictionary<string, CalendarListEntry> GetCalendarsAndSetInternalCalendars()
	{
		// Export addresses of every configured user. A secondary calendar counts as owned only if
		// one of these addresses is an owner in its ACL.
		var ownedOrShared = new HashSet<string>(_configuration.UserConfigurations.Select(GetEmail)); //migrating these users
		var internalCalendars = new Dictionary<string, CalendarListEntry>();
		var request = _calendarService.CalendarList.List();
		do
		{
			var data = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null, "GetCalendars");
			if(data is not null)
			{
				request.PageToken = data.NextPageToken;
				if(data.Items is not null && data.Items.Any())
				{
					foreach(var calendarListEntry in data.Items)
					{
						_logger.Debug("Checking calendar {CSummary} {CId}", calendarListEntry.Summary, calendarListEntry.Id);
						string name;
						var primaryName = string.Empty;
						var emails = new List<string>();
						// The primary calendar is always kept. Its ACL is read only for the
						// shared-user list; the ownership result is ignored.
						if (calendarListEntry.Primary.GetValueOrDefault())
						{
							if (_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleCalendarName))
							{
								name = _configuration.Deprovisioning.GoogleCalendarName;
								primaryName = _configuration.Deprovisioning.GoogleCalendarName;
							}
							else
							{
								name = InternalCalendar.MAIN_CALENDAR;
								primaryName = calendarListEntry.Summary;
							}
							// Add throws if the name is already present. The indexer below then
							// rewrites the same entry. Secondary calendars never take the primary's
							// name or an earlier name, so none replaces another in the dictionary.
							internalCalendars.Add(name, calendarListEntry);
							GetOwnerAndSharedInformation(calendarListEntry, ownedOrShared, out emails);
						}
						else if (calendarListEntry.Id.EndsWith("group.calendar.google.com") && GetOwnerAndSharedInformation(calendarListEntry, ownedOrShared, out emails)) //secondary calendars are denoted thus
						{
							_logger.Debug("Secondary calendar owner {CSummary} {CId}", calendarListEntry.Summary, calendarListEntry.Id);
							name = calendarListEntry.Summary;
							var reservedName = _configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleCalendarName) ? _configuration.Deprovisioning.GoogleCalendarName : InternalCalendar.MAIN_CALENDAR;
							// A clashing summary gets the calendar id appended. For example, a
							// second "Team" becomes "Team (id)", so it never replaces an entry
							// already in the map.
							if (internalCalendars.ContainsKey(name) || name == reservedName)
							{
								name = $"{name} ({calendarListEntry.Id})";
							}
						}
						else
						{
							_logger.Debug("Skipping non-owned secondary calendar {CSummary} {CId}", calendarListEntry.Summary, calendarListEntry.Id);
							continue;
						}
						internalCalendars[name] = calendarListEntry;
						// Primary calendars always get a record; secondary calendars get one only
						// when all calendars are being migrated, which matches what
						// ProcessCalendars exports.
						if (calendarListEntry.Primary.GetValueOrDefault() || _configuration.MigrateAllCalendars)
						{
							InternalCalendar internalCalendar = new InternalCalendar(_configuration, _userId);
							internalCalendar.Id = $"{calendarListEntry.Id}_{_userId}";
							internalCalendar.UserId = _userId;
							internalCalendar.Name = name;
							// For the primary calendar without a deprovisioning name, the Summary
							// may be null.
							internalCalendar.PrimaryCalendarName = primaryName ?? string.Empty;
							internalCalendar.Description = calendarListEntry.Description ?? string.Empty;
							internalCalendar.BackgroundColor = calendarListEntry.BackgroundColor;
							internalCalendar.ForegroundColor = calendarListEntry.ForegroundColor;
							internalCalendar.SourceId = calendarListEntry.Id;
							internalCalendar.CalendarSourceId = $"{calendarListEntry.Id}_{_userId}";
							if(!string.IsNullOrEmpty(calendarListEntry.TimeZone))
							{
								internalCalendar.TzId = calendarListEntry.TimeZone;
							}
							foreach(var email in emails)
							{
								// Stores the ToString form of each SharedUser built from the ACL.
								internalCalendar.SharedUsers.Add(email);
							}
							internalCalendar.Save();
						}
					}
				}
			}
			else
			{
				request.PageToken = null;
			}
		} while(!string.IsNullOrEmpty(request.PageToken));
		return internalCalendars;
	}
	/// <summary>
	/// Pages through the calendar's ACL and collects user and domain rules whose domain passes
	/// IsValidEntry into emails. It returns true only if the first owner rule naming a migrating
	/// user names the acting account itself.
	/// </summary>
	bool GetOwnerAndSharedInformation(CalendarListEntry calendarListEntry, HashSet<string> ownedOrShared, out List<string> emails)
	{
		var isRelevant = false;
		bool matchedViewingUser=false;
		emails = new List<string>();
		var request = _calendarService.Acl.List(calendarListEntry.Id);
		do
		{
			// Forbidden comes back as null instead of an exception; the loop stops and the method
			// returns whatever was gathered, which on the first page is nothing.
			var results = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.Forbidden }, ReturnBehaviour.Null);
			if (results == null)
			{
				break; //access violation, skip
			}
			request.PageToken = results.NextPageToken;
			if (results.Items is not null && results.Items.Any())
			{
				foreach (var item in results.Items.Where(car => car.Scope != null && car.Scope.Type != null && car.Scope.Value != null && ("user".Equals(car.Scope.Type) || "domain".Equals(car.Scope.Type))))
				{
					var isDomainSharing = "domain".Equals(item.Scope.Type);
					// Domain-wide rules are stored under the literal entry "domain". User
					// addresses have an encoded "%40" turned back into "@".
					var entry = isDomainSharing ? "domain" : item.Scope.Value.Replace("%40", "@"); //for some reason the encoding is wrong with emails that require encoding like external emails and xxxxx@xxxx.com causes errors
					if (IsValidEntry(item, isDomainSharing))
					{
						// Any role other than the four below keeps no rights and an unknown
						// permission level. The reader role gets read rights but also an unknown
						// level.
						int rights = InternalCalendar.RIGHTS_NONE;
						CalendarPermissionLevel permissionLevel = CalendarPermissionLevel.Unknown;
						if (item.Role.Equals("writer"))
						{
							permissionLevel = CalendarPermissionLevel.Edit;
							rights = InternalCalendar.RIGHTS_EDIT;
						}
						else if (item.Role.Equals("reader"))
						{
							permissionLevel = CalendarPermissionLevel.Unknown;
							rights = InternalCalendar.RIGHTS_READ;
						}
						else if (item.Role.Equals("owner"))
						{
							permissionLevel = CalendarPermissionLevel.Owner;
							rights = InternalCalendar.RIGHTS_ALL;
						}
						else if (item.Role.Equals("freeBusyReader"))
						{
							permissionLevel = CalendarPermissionLevel.FreeBusy;
							rights = InternalCalendar.RIGHTS_FREE_BUSY;
						}
						var acl = new SharedUser()
						{
							EmailAddress = entry,
							SecurityMask = rights,
							PermissionLevel = permissionLevel
						};
						_logger.Debug("Final shared user entry is {Su}", acl);
						emails.Add(acl.ToString());
						// A domain entry never matches here, because the set holds only user
						// addresses.
						if (!isRelevant && permissionLevel == CalendarPermissionLevel.Owner && ownedOrShared.Contains(entry.ToLowerInvariant()))
						{
							// This comparison is case-sensitive, unlike the set lookup above,
							// which lowercases the entry.
							if (_importingUser.Equals(entry))
							{
								_logger.Debug("Migrating users contains '{UserEmail}' migrating '{EntrySummary}' as this user", entry, calendarListEntry.Summary);
								matchedViewingUser = true;
							}
							isRelevant = true;
						}
					}
				}
			}
		} while(!string.IsNullOrEmpty(request.PageToken));
		return matchedViewingUser;
	}
	bool IsValidEntry(AclRule aclRule, bool isDomainSharing)
	{
		var value = aclRule.Scope.Value;
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		// Rebuilt on every call from the current configuration.
		var validDomains = new HashSet<string>(_configuration.DomainReplacements.Select(x=>x.Name)){ _configuration.GoogleExportDomain };
		if (!isDomainSharing)
		{
			// A value that does not parse as an email address is rejected before any domain
			// comparison.
			value = StringUtil.GetEmailDomainPart(value, out var isValidEmail);
			if (!isValidEmail)
			{
				return false;
			}
		}
		return validDomains.Any(x => x.Equals(value, StringComparison.OrdinalIgnoreCase));
	}
	/// <summary>
	/// Used to build the set of migrating-user addresses compared against ACL owners.
	/// </summary>
	string GetEmail(UserConfiguration userConfiguration)
	{
		return GoogleAddressUtil.GetEmail(userConfiguration.ExportName, _configuration, true);
	}
}
