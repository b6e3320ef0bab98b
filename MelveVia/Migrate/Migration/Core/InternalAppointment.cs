/*
 * Holds one calendar event for migration. It keeps plain field-backed properties, recipient lists
 * that are normalized and de-duplicated as they are added, a prefixing helper for shared ids, a
 * clone that separates the recipient lists, and a Save that logs a trace snapshot before handing
 * off to the base save. The configuration inherited from the base class is the shared state that
 * decides whether addresses are lowercased. An instance built without one lowercases every
 * address. A configuration can be supplied through the constructor or through SetConfiguration
 * before recipients are added.
 */
using MelveVia.Migrate.Common;

using Newtonsoft.Json;

using NLog;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Calendar event record; also carries task fields that are not persisted.
    /// </summary>
    public class InternalAppointment : InternalRepeatingItem, ICloneable, IRepeatingItem, IHasAttachments
    {
        #region Constants

        public const string CtsCalendarId = "CTSCALID";
        /// <summary>
        /// The attendee response codes run 0 to 3 in the order accepted, declined, invited,
        /// tentative.
        /// </summary>
        public const int StatusAccepted = 0;
        public const int StatusDeclined = 1;
        public const int StatusInvited = 2;
        public const int StatusTentative = 3;
        /// <summary>
        /// Upper bound on recurrence text length, in characters.
        /// </summary>
        public const int MaxRecurrenceLength = 4096;

        #endregion Constants

        #region Fields

        /// <summary>
        /// String fields start empty and lists start as new empty lists, so getters return non-null
        /// values unless a setter assigns null.
        /// </summary>
        string _eventType = string.Empty;
        List<string> _to = new List<string>();
        List<string> _cc = new List<string>();
        List<string> _resources = new List<string>();
        string _exchangeCleanGlobalObjectId = string.Empty;
        /// <summary>
        /// These start true, so an appointment whose source never sets them counts as a meeting
        /// with invites already sent.
        /// </summary>
        bool _isMeeting = true;
        bool _isInvitesSent = true;
        /// <summary>
        /// The guest permissions are nullable, so null means no value was given, which is kept
        /// apart from an explicit false.
        /// </summary>
        bool? _guestsCanInviteOthers;
        bool? _guestsCanModify;
        bool? _guestsCanSeeOtherGuests;
        bool _isDeleted;
        string _originalStartTimeDateTimeRaw = string.Empty;
        string _originalStartTimeDate = string.Empty;
        string _originalStartTimeTimeZone = string.Empty;
        /// <summary>
        /// Each exception is itself a full InternalAppointment, so it carries its own recipients
        /// and original start fields.
        /// </summary>
        List<InternalAppointment> _eventExceptions = new List<InternalAppointment>();
        string _exception = string.Empty;
        string _hangoutLink = string.Empty;
        InternalConferenceData _conferenceData;
        string _fromName = string.Empty;
        double _duration;
        string _messageId = string.Empty;
        List<Alarm> _alarms = new List<Alarm>();
        /// <summary>
        /// These three task fields default to 0, the default TaskStatus and DateTime.MinValue until
        /// set.
        /// </summary>
        double _percentageComplete;
        TaskStatus _statusProperty;
        DateTime _completedDate;
        string _exchangeMessageDeliveryTime = string.Empty;
        string _exchangeClientSubmitTime = string.Empty;
        string _exchangeMessageFlags = string.Empty;
        string _legacyId = string.Empty;
        string _calendarSourceId = string.Empty;
        string _cloudStorageLocation = string.Empty;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Leaves the configuration null, so addresses are always lowercased; no database accessor
        /// exists until the first base persistence call creates one from UserId.
        /// </summary>
        public InternalAppointment() { }
        /// <summary>
        /// The base creates the database accessor right away when userId is non-null.
        /// </summary>
        public InternalAppointment(Configuration configuration, string userId) : base(configuration, userId) { }

        #endregion Constructors

        /// <summary>
        /// A single static logger serves all instances; only Save uses it, to check the trace
        /// level.
        /// </summary>
        private static readonly Logger _log = LogManager.GetLogger(T8dd592349cc7427bd014);

        /// <summary>
        /// Adds the configured prefix when enabled; a null id then gives just the prefix, otherwise
        /// a null id gives an empty string.
        /// </summary>
        public static string GetCommonId(Configuration configuration, string id)
        {
            // With the prefix enabled and a prefix value of "p-", the id "abc" becomes "p-abc".
            if (configuration.AppointmentCommonUidPrefix)
            {
                return configuration.AppointmentCommonUidPrefixValue + id;
            }

            return id ?? string.Empty;
        }

        /// <summary>
        /// MemberwiseClone shares reference fields; the three recipient lists are copied so edits
        /// on the clone don't reach the original. EventExceptions, ExtraReminders and
        /// ConferenceData stay shared.
        /// </summary>
        public new object Clone()
        {
            // Value fields and strings need nothing more, since strings are immutable; only
            // mutable lists can leak edits between copies.
            var clone = (InternalAppointment)MemberwiseClone();

            // Copying the elements into a new list is enough to separate them, because the
            // elements are strings.
            clone.ToList = new List<string>(ToList);
            clone.CcList = new List<string>(CcList);
            clone.ResourceList = new List<string>(ResourceList);

            return clone;
        }

        #region Members

        public string EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        /// <summary>
        /// The list setters store the caller's list reference itself, so later edits through either
        /// side are shared; a null list makes the Add methods throw.
        /// </summary>
        public List<string> ToList
        {
            get { return _to; }
            set { _to = value; }
        }

        public List<string> CcList
        {
            get { return _cc; }
            set { _cc = value; }
        }
        public List<string> ResourceList
        {
            get { return _resources; }
            set { _resources = value; }
        }

        /// <summary>
        /// Exchange's unique value. We have to match it during measge merges or we will get duplicates.
        /// </summary>
        public string ExchangeCleanGlobalObjectId
        {
            get { return _exchangeCleanGlobalObjectId; }
            set { _exchangeCleanGlobalObjectId = value; }
        }
        public bool ExchangeIsMeeting
        {
            get { return _isMeeting; }
            set { _isMeeting = value; }
        }
        public bool ExchangeIsInvitesSent
        {
            get { return _isInvitesSent; }
            set { _isInvitesSent = value; }
        }
        public bool? GuestsCanInviteOthers
        {
            get { return _guestsCanInviteOthers; }
            set { _guestsCanInviteOthers = value; }
        }
        public bool? GuestsCanModify
        {
            get { return _guestsCanModify; }
            set { _guestsCanModify = value; }
        }
        public bool? GuestsCanSeeOtherGuests
        {
            get { return _guestsCanSeeOtherGuests; }
            set { _guestsCanSeeOtherGuests = value; }
        }
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        /// <summary>
        /// The original start values are kept as text exactly as received; nothing in this class
        /// parses them.
        /// </summary>
        public string OriginalStartTimeDateTimeRaw
        {
            get { return _originalStartTimeDateTimeRaw; }
            set { _originalStartTimeDateTimeRaw = value; }
        }

        public string OriginalStartTimeDate
        {
            get { return _originalStartTimeDate; }
            set { _originalStartTimeDate = value; }
        }

        public string OriginalStartTimeTimeZone
        {
            get { return _originalStartTimeTimeZone; }
            set { _originalStartTimeTimeZone = value; }
        }
        public List<InternalAppointment> EventExceptions
        {
            get { return _eventExceptions; }
            set { _eventExceptions = value; }
        }

        /// <summary>
        /// Addresses are lowercased unless the configuration is Coop; with no configuration they
        /// are always lowercased.
        /// </summary>
        string convertToLowerIfNotCloudCoop(string email)
        {
            if (_configuration == null || !_configuration.IsCoop)
            {
                return email.ToLowerInvariant();
            }

            return email;
        }

        /// <summary>
        /// Empty or null input is ignored; duplicates are detected case-insensitively, so the first
        /// spelling kept wins.
        /// </summary>
        public void AddResource(string to)
        {
            if (!string.IsNullOrEmpty(to))
            {
                to = convertToLowerIfNotCloudCoop(to);

                if (!ResourceList.Contains(to, StringComparer.OrdinalIgnoreCase))
                {
                    ResourceList.Add(to);
                }
            }
        }

        /// <summary>
        /// Follows the same rules as AddResource: empty input is ignored, the address is
        /// normalized, and a duplicate that differs only by case is skipped.
        /// </summary>
        public void AddTo(string to)
        {
            if (!string.IsNullOrEmpty(to))
            {
                to = convertToLowerIfNotCloudCoop(to);

                if (!ToList.Contains(to, StringComparer.OrdinalIgnoreCase))
                {
                    ToList.Add(to);
                }
            }
        }
        public void AddCc(string cc)
        {
            if (!string.IsNullOrEmpty(cc))
            {
                cc = convertToLowerIfNotCloudCoop(cc);

                if (!CcList.Contains(cc, StringComparer.OrdinalIgnoreCase))
                {
                    CcList.Add(cc);
                }
            }
        }
        /// <summary>
        /// Case-sensitive prefix match of the lowercased recipient against To then Cc; a list entry
        /// kept in mixed case under Coop may not match.
        /// </summary>
        public bool CheckDefaultRecipient(string recipient)
        {
            if (!string.IsNullOrEmpty(recipient))
            {
                // The recipient is lowercased whatever the configuration says, unlike the Add
                // methods, which leave it alone under Coop.
                recipient = recipient.ToLower(CultureInfo.InvariantCulture);                

                foreach (var item1 in ToList)
                {
                    if (item1.StartsWith(recipient))
                    {
                        return true;
                    }
                }

                // Cc is searched only when no To entry matched; ResourceList is never searched.
                foreach (var item2 in CcList)
                {
                    if (item2.StartsWith(recipient))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        public string Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }
        public string HangoutLink
        {
            get { return _hangoutLink; }
            set { _hangoutLink = value; }
        }

        /// <summary>
        /// ConferenceData may be null and is allowed to be stored as null.
        /// </summary>
        [AllowNull(true)]
        public InternalConferenceData ConferenceData
        {
            get { return _conferenceData; }
            set { _conferenceData = value; }
        }
        public string FromName
        {
            get { return _fromName; }
            set { _fromName = value; }
        }
        public double Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        public string MessageId
        {
            get { return _messageId; }
            set { _messageId = value; }
        }
        /// <summary>
        /// Backed by the _alarms field. Clone leaves this list shared between the copy and the
        /// original.
        /// </summary>
        public List<Alarm> ExtraReminders
        {
            get { return _alarms; }
            set { _alarms = value; }
        }
        /// <summary>
        /// Task fields are kept in memory only and are not written by Save.
        /// </summary>
        [NotPersistable]
        public double PercentageComplete
        {
            get { return _percentageComplete; }
            set { _percentageComplete = value; }
        }
        [NotPersistable]
        public TaskStatus Status
        {
            get { return _statusProperty; }
            set { _statusProperty = value; }
        }
        /// <summary>
        /// Holds DateTime.MinValue until assigned.
        /// </summary>
        [NotPersistable]
        public DateTime CompletedDate
        {
            get { return _completedDate; }
            set { _completedDate = value; }
        }
        public string ExchangeMessageDeliveryTime
        {
            get { return _exchangeMessageDeliveryTime; }
            set { _exchangeMessageDeliveryTime = value; }
        }
        public string ExchangeClientSubmitTime
        {
            get { return _exchangeClientSubmitTime; }
            set { _exchangeClientSubmitTime = value; }
        }
        public string ExchangeMessageFlags
        {
            get { return _exchangeMessageFlags; }
            set { _exchangeMessageFlags = value; }
        }
        public string LegacyId
        {
            get { return _legacyId; }
            set { _legacyId = value; }
        }
        public string CalendarSourceId
        {
            get { return _calendarSourceId; }
            set { _calendarSourceId = value; }
        }
        public string CloudStorageLocation
        {
            get { return _cloudStorageLocation; }
            set { _cloudStorageLocation = value; }
        }

        #endregion Members

        #region Methods

        /// <summary>
        /// Trace output serializes the whole object with content excluded, which costs time, so it
        /// runs only when trace logging is on.
        /// </summary>
        public override bool Save()
        {
            if (_log.IsTraceEnabled)
            {
                // Serialization runs on the current object before the base save, so the logged
                // text shows the state about to be written.
                _log.Trace(T8dd592349cc73dbc621c, JsonConvert.SerializeObject(this, new JsonSerializerSettings() { ContractResolver = new ExcludeContentContractResolver() }));
            }

            // The result of the base save is returned unchanged, so a false or an exception from
            // persistence reaches the caller directly.
            return base.Save();
        }

        #endregion Methods
    }
}
