/*
 * Reads a user's Gmail settings through a GoogleMailSettingsApi instance and writes them back, so
 * it serves as both the export and the import end of a settings migration. The getters turn
 * labels, signature, vacation, POP, IMAP, forwarding and delegates into dictionaries, plain
 * strings or an InternalOutOfOffice. POP, IMAP and forwarding travel as semicolon-joined strings,
 * and the matching Update method depends on the order of their parts. GetOutOfOffice normalises
 * vacation dates and may read the user's calendar timezone to move them by a day, while
 * UpdateOutOfOffice turns the same model back into vacation fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Gmail.v1.Data;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google
{
	public sealed class GMailSettingsService : ServiceBase
	{
		private readonly GoogleMailSettingsApi _gMailSettingsApi;
		private static readonly Logger Logger = NLog.LogManager.GetLogger("GMailSettingsService");
		/// <summary>
		/// The export flag goes only to the API wrapper; nothing in this class branches on it.
		/// </summary>
		public GMailSettingsService(Configuration configuration, bool export) : base(configuration)
		{
			_gMailSettingsApi = new GoogleMailSettingsApi(export, configuration);
		}

		/// <summary>
		/// A null reply from the API is returned as null, not as an empty dictionary, and two
		/// labels with the same name make ToDictionary throw ArgumentException.
		/// </summary>
		public Dictionary<string, string> GetLabels(string userName)
		{
			var labels = _gMailSettingsApi.RetrieveLabels(userName);
			if (labels == null)
			{
				return null;
			}
			return labels.ToDictionary(l => l.Name, l => l.Id);
		}

		public void CreateLabel(string userName, string labelName)
		{
			_gMailSettingsApi.CreateLabel(userName, labelName);
		}

		public string GetSignature(string userName)
		{
			return _gMailSettingsApi.RetrieveSignature(userName).Signature;
		}

		/// <summary>
		/// Start and end stay epoch-millisecond values written as strings, so UpdateOutOfOffice can
		/// read them back with long.TryParse.
		/// </summary>
		public InternalOutOfOffice GetOutOfOffice(string userName, UserConfiguration user)
		{
			var vacation = _gMailSettingsApi.RetrieveVacation(userName);
			var internalVacation = new InternalOutOfOffice(_configuration);
			// The raw API values are the defaults and stay unchanged whenever the start is null or
			// the user's zone is not ahead of UTC.
			long? startDate = vacation.StartTime;
			long? endDate = vacation.EndTime;
			if (vacation.StartTime != null)
			{
				DateTime vSDate = DateTimeUtility.FromEpochMilliseconds(vacation.StartTime.Value);
				// Drops the time of day, so the start sits on midnight of its calendar day before
				// any shift.
				vSDate = new DateTime(vSDate.Year, vSDate.Month, vSDate.Day, 0, 0, 0);
				// When the user's zone is ahead of UTC on that day, both truncated dates move to
				// the next midnight. The end is adjusted only inside this branch, so it is never
				// moved unless the start is moved too.
				if (IsESTLaterThanUTC(vSDate, user))
				{
					startDate = DateTimeUtility.MillisecondsSinceEpoch(vSDate.AddDays(1));

					if (vacation.EndTime != null)
					{
						DateTime vEDate = DateTimeUtility.FromEpochMilliseconds(vacation.EndTime.Value);
						vEDate = new DateTime(vEDate.Year, vEDate.Month, vEDate.Day, 0, 0, 0);
						// An end at or before the epoch keeps its raw value.
						if (vEDate > DateTimeUtility.EpochTime)
						{
							endDate = DateTimeUtility.MillisecondsSinceEpoch(vEDate.AddDays(1));
						}
					}
				}
			}
			
			// A null long? formats as an empty string, so a missing start or end becomes "" and
			// does not throw.
			internalVacation.StartTime = startDate.ToString();
			internalVacation.EndTime = endDate.ToString();

			// Only one plain-text body and one HTML body are read, so the same text fills both the
			// internal and the external reply, with nulls turned into empty strings.
			internalVacation.InternalReply = vacation.ResponseBodyPlainText ?? string.Empty;
			internalVacation.InternalReplyHtml = vacation.ResponseBodyHtml ?? string.Empty;
			internalVacation.InternalReplyLanguage = "en-US";
			internalVacation.ExternalReply = vacation.ResponseBodyPlainText ?? string.Empty;
			internalVacation.ExternalReplyHtml = vacation.ResponseBodyHtml ?? string.Empty;
			internalVacation.ExternalReplyLanguage = "en-US";
			internalVacation.Subject = vacation.ResponseSubject;

			internalVacation.State = GetAutoReplyStatus(vacation);
			internalVacation.Audience = GetAudience(vacation);

			return internalVacation;
		}

		/// <summary>
		/// Both flags false give All; contacts true gives KnownExternal whatever the domain flag
		/// is; domain true with contacts false gives None. With RestrictToContacts null the result
		/// is All. These rules invert the flags that UpdateOutOfOffice writes.
		/// </summary>
		private InternalOutOfOffice.ExternalAudience GetAudience(VacationSettings vs)
		{
			var audience = InternalOutOfOffice.ExternalAudience.All;
			if (vs.RestrictToContacts != null && vs.RestrictToContacts == true)
			{
				audience = InternalOutOfOffice.ExternalAudience.KnownExternal;
			}
			if (vs.RestrictToDomain != null && vs.RestrictToDomain == false && vs.RestrictToContacts != null && vs.RestrictToContacts == false)
			{
				audience = InternalOutOfOffice.ExternalAudience.All;
			}
			else if (vs.RestrictToDomain != null && vs.RestrictToDomain == true && vs.RestrictToContacts != null && vs.RestrictToContacts == true)
			{
				audience = InternalOutOfOffice.ExternalAudience.KnownExternal;
			}
			else if (vs.RestrictToDomain != null && vs.RestrictToDomain == false && vs.RestrictToContacts != null && vs.RestrictToContacts == true)
			{
				audience = InternalOutOfOffice.ExternalAudience.KnownExternal;
			}
			else if (vs.RestrictToDomain != null && vs.RestrictToDomain == true && vs.RestrictToContacts != null && vs.RestrictToContacts == false)
			{
				audience = InternalOutOfOffice.ExternalAudience.None;
			}

			return audience;
		}

		/// <summary>
		/// A null or false EnableAutoReply gives NotSpecified. Enabled with an end time gives
		/// Scheduled, and enabled without one gives Enabled; the start time is not consulted.
		/// </summary>
		private InternalOutOfOffice.OutOfOfficeState GetAutoReplyStatus(VacationSettings vs)
		{
			InternalOutOfOffice.OutOfOfficeState state = InternalOutOfOffice.OutOfOfficeState.NotSpecified;

			if (vs.EnableAutoReply != null && (bool)vs.EnableAutoReply)
			{
				if (vs.EndTime != null)
				{
					state = InternalOutOfOffice.OutOfOfficeState.Scheduled;
				}
				else
				{
					state = InternalOutOfOffice.OutOfOfficeState.Enabled;
				}
			}

			return state;
		}

		/// <summary>
		/// Treats vSDate as UTC, converts it into the user's zone and checks the sign of the
		/// difference. For example, a zone at UTC+2 gives +120 minutes and true, and UTC-5 gives
		/// -300 and false.
		/// </summary>
		private bool IsESTLaterThanUTC(DateTime vSDate, UserConfiguration user)
		{
			bool estLater;
			try
			{
				HybridSet<string> foldersToProcess = new HybridSet<string>(true);
				// The exporter is created only to read the user's main calendar timezone, an
				// Olson-style name that is mapped to a Windows zone name before the conversion.
				IGoogleCalendarExporter exporter = new GoogleCalendarExporter(_configuration, user, ref foldersToProcess);
				string userTZ = exporter.GetMainCalendarTimezone();
				string tzWin = TimeZoneUtil.OlsonMap[userTZ].WindowsName;
				estLater = DateTimeUtility.ConvertTimeFromUtc(vSDate, tzWin).Subtract(vSDate).TotalMinutes > 0;
			}
			catch (Exception ex)
			{
				// Any failure, including a zone missing from OlsonMap, returns false, so the dates
				// stay unshifted and the export continues.
				Logger.Warn("Unable to resolve user timezone. {ExMessage}", ex.Message);
				estLater = false;
			}

			return estLater;
		}


		public string GetPop(string userName)
		{
			var pop = _gMailSettingsApi.RetrievePop(userName);
			if (pop == null)
			{
				throw new GoogleExporterException("PopSettings entry is null for " + userName);
			}
			// Produces exactly the two-part form that UpdatePop requires.
			return $"{pop.Disposition};{pop.AccessWindow}";
		}

		/// <summary>
		/// The IMAP settings as "enabled;autoExpunge;expungeBehavior;maxFolderSize", the four parts
		/// UpdateImap splits back out. Missing values are left empty.
		/// </summary>
		public string GetImap(string userName)
		{
			var imap = _gMailSettingsApi.RetrieveImap(userName);
			if (imap == null)
			{
				throw new GoogleExporterException("ImapSettings entry is null for " + userName);
			}
			return $"{imap.Enabled};{imap.AutoExpunge};{imap.ExpungeBehavior};{imap.MaxFolderSize}";
		}

		/// <summary>
		/// The forwarding settings as "enabled;destination;disposition", the three parts
		/// UpdateForwarding splits back out.
		/// </summary>
		public string GetForwarding(string userName)
		{
			var forwarding = _gMailSettingsApi.RetrieveForwarding(userName);
			if (forwarding == null)
			{
				throw new GoogleExporterException("Forwarding entry is null for " + userName);
			}
			return $"{forwarding.Enabled};{forwarding.EmailAddress};{forwarding.Disposition}";
		}

		/// <summary>
		/// ToList materialises the deferred projection from the retrying overload.
		/// </summary>
		public List<string> GetDelegates(string email)
		{
			return GetDelegates(email, 0).ToList();
		}

		/// <summary>
		/// Retries recursively and without delay after any exception. Calls run with counts 0 to 5,
		/// and a failure at count 5 rethrows, so at most six attempts are made. Only the API call
		/// is inside the try, because the Select runs later, when the caller enumerates it.
		/// </summary>
		public IEnumerable<string> GetDelegates(string email, int retryCount)
		{
			try
			{
				var delegates = _gMailSettingsApi.GetDelegates(email);
				if (delegates == null)
				{
					return Enumerable.Empty<string>();
				}

				return delegates.Select(d => d.DelegateEmail);

			}
			catch (Exception)
			{
				if (retryCount > 4)
				{
					throw;
				}

				return GetDelegates(email, retryCount + 1);
			}
		}

		/// <summary>
		/// The middle parameter is not read. The settings string must have at least four parts, or
		/// the indexing below throws IndexOutOfRangeException.
		/// </summary>
		public void UpdateImap(string userName, string notUsed, string settings)
		{
			var values = settings.Split(';');

			bool tmp;

			bool? enabled = null;
			// bool.TryParse accepts the "True"/"False" text that GetImap writes; any part that
			// fails to parse, including an empty one, is passed on as null.
			if (bool.TryParse(values[0], out tmp))
			{
				enabled = tmp;
			}

			bool? autoExpunge = null;
			if (bool.TryParse(values[1], out tmp))
			{
				autoExpunge = tmp;
			}

			string exposeFolder = null;

			if (!string.IsNullOrEmpty(values[2]))
			{
				exposeFolder = values[2];
			}

			int? maxSize = null;
			int tmpInt;
			if (int.TryParse(values[3], out tmpInt))
			{
				maxSize = tmpInt;
			}

			_gMailSettingsApi.UpdateImap(userName, enabled, autoExpunge, exposeFolder, maxSize);
		}

		/// <summary>
		/// Any part count other than two throws GoogleImporterException; the two parts are passed
		/// through as text.
		/// </summary>
		public void UpdatePop(string userName, string notUsed, string settings)
		{
			var values = settings.Split(';');

			if (values.Length == 2)
			{
				_gMailSettingsApi.UpdatePop(userName, values[0], values[1]);
			}
			else
			{
				throw new GoogleImporterException("Invalid POP settings");
			}

		}

		public void UpdateOutOfOffice(string userName, InternalOutOfOffice ooo)
		{
			long startTimeMicroseconds;
			DateTime dt;
			bool enabled, restrictToDomain, restrictToContacts;
			long? startTime = null;
			// Accepts either the epoch-millisecond numbers that GetOutOfOffice emits or any date
			// text DateTime.TryParse understands, which is converted to milliseconds; empty or
			// unparsable text leaves the value null.
			if (long.TryParse(ooo.StartTime, out startTimeMicroseconds))
			{
				startTime = startTimeMicroseconds;
			}
			else if (DateTime.TryParse(ooo.StartTime, out dt))
			{
				startTime = DateTimeUtility.MillisecondsSinceEpoch(dt);
			}

			long? endTime = null;
			if (long.TryParse(ooo.EndTime, out startTimeMicroseconds))
			{
				endTime = startTimeMicroseconds;
			}
			else if (DateTime.TryParse(ooo.EndTime, out dt))
			{
				endTime = DateTimeUtility.MillisecondsSinceEpoch(dt);
			}

			// Both Enabled and Scheduled switch the reply on; the schedule itself comes only from
			// the start and end times.
			enabled = ooo.State == InternalOutOfOffice.OutOfOfficeState.Enabled || ooo.State == InternalOutOfOffice.OutOfOfficeState.Scheduled;

			// Audience All sets both flags to false.
			restrictToDomain = ooo.Audience == InternalOutOfOffice.ExternalAudience.KnownExternal ||
								ooo.Audience == InternalOutOfOffice.ExternalAudience.None;

			// KnownExternal sets both flags true and None sets only the domain flag, so
			// GetAudience reads each audience back unchanged.
			restrictToContacts = ooo.Audience == InternalOutOfOffice.ExternalAudience.KnownExternal;

			// An empty subject falls back to "Automatic reply". Only the internal reply bodies are
			// sent.
			_gMailSettingsApi.UpdateVacation(userName, enabled,
				string.IsNullOrEmpty(ooo.Subject) ? "Automatic reply" : ooo.Subject,
				ooo.InternalReply, ooo.InternalReplyHtml, restrictToDomain, restrictToContacts,
				startTime, endTime);
		}

		public void UpdateSignature(string userName, string notUsed, string sig)
		{
			_gMailSettingsApi.UpdateSignature(userName, sig);
		}

		public void UpdateForwarding(string userName, string notUsed, string settings)
		{
			// A blank user name or blank settings is only logged at debug level and skipped,
			// whereas a wrong part count throws.
			if (string.IsNullOrWhiteSpace(userName))
			{
				Logger.Debug("{MethodName} {MethodName} is empty.", nameof(UpdateForwarding), nameof(userName));
				return;
			}

			if (string.IsNullOrWhiteSpace(settings))
			{
				Logger.Debug("{MethodName} {MethodName} is empty.", nameof(UpdateForwarding), nameof(settings));
				return;
			}
			var values = settings.Split(';');
			Logger.Debug("{MethodName} settings for {UserName} :{Settings}", nameof(UpdateForwarding), userName, settings);
			if (values.Length == 3)
			{
				bool? enabled = null;
				string tmp = values[0];

				// An empty enabled part becomes null; any other text must be a valid boolean, or
				// bool.Parse throws FormatException.
				if (!string.IsNullOrEmpty(tmp))
				{
					enabled = bool.Parse(tmp);
				}

				var destEmail = values[1];
				// The destination address goes through the configured domain replacement before it
				// is written.
				DomainReplacer.ReplaceDomainAddreses(ref destEmail, DomainReplacementType.Username, _configuration);

				_gMailSettingsApi?.UpdateForwarding(userName, enabled, destEmail, values[2]);
			}
			else
			{
				throw new GoogleImporterException("Invalid Forwarding settings");
			}
		}

		public void AddDelegate(string userName, string notUsed, string delegateEmail)
		{
			// The delegate address gets the same configured domain replacement as forwarding
			// destinations.
			DomainReplacer.ReplaceDomainAddreses(ref delegateEmail, DomainReplacementType.Username, _configuration);
			_gMailSettingsApi.AddDelegate(userName, delegateEmail);
		}

		/// <summary>
		/// "shouldMarkAsRead" and "shouldArchive" select that action; any other value is passed as
		/// the eighth argument, with both action flags false. In every case the filter text is the
		/// fifth argument, the seventh is null and the other string arguments are empty.
		/// </summary>
		public void AddFilter(string userName, string actionOrLabel, string filter)
		{
			switch (actionOrLabel)
			{
				case "shouldMarkAsRead":
					_gMailSettingsApi.CreateFilter(
						userName,
						string.Empty,
						string.Empty,
						string.Empty,
						filter,
						string.Empty,
						null,
						string.Empty,
						shouldMarkAsRead: true,
						shouldArchive: false);
					break;
				case "shouldArchive":
					_gMailSettingsApi.CreateFilter(
						userName,
						string.Empty,
						string.Empty,
						string.Empty,
						filter,
						string.Empty,
						null,
						string.Empty,
						shouldMarkAsRead: false,
						shouldArchive: true);
					break;
				default:
					_gMailSettingsApi.CreateFilter(
						userName,
						string.Empty,
						string.Empty,
						string.Empty,
						filter,
						string.Empty,
						null,
						actionOrLabel,
						false,
						false);
					break;
			}
		}
	}
}
