/*
 * Holds one calendar appointment's data in memory: title, start and end times with time zone ids,
 * body text in plain and HTML form, status flags, recurrence data, categories and attachments.
 * Nearly every member is a plain property over its own field. The only logic is in the FromAddress
 * setter, the HasAttachments check and the static Truncate helper. Load fills this same instance
 * by passing it and an id to the inherited _dbAccess, so every property keeps its field default
 * until that call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Both constructors leave every property at the initial value of its field; the second only
/// forwards configuration and user id to InternalBase.
/// </summary>
public class InternalRepeatingItem : InternalBase
{
    #region Constructors

    public InternalRepeatingItem()
    {
    }

    public InternalRepeatingItem(Configuration configuration, string userId)
        : base(configuration, userId)
    {
    }

    #endregion

    #region Properties

    private string _title = string.Empty;

    public string Title
    {
        get => _title;
        set => _title = value;
    }

    private string _recurranceRule = string.Empty;

    [LongText(true)]
    public string RecurranceRule
    {
        get => _recurranceRule;
        set => _recurranceRule = value;
    }

    private bool _isRecurranceException;

    public bool IsRecurrenceException
    {
        get => _isRecurranceException;
        set => _isRecurranceException = value;
    }

    private int _reminderTime;

    public int ReminderTime
    {
        get => _reminderTime;
        set => _reminderTime = value;
    }

    private string _fromAddress = string.Empty;

    public string FromAddress
    {
        get => _fromAddress;
        set
        {
            // A null or empty value is stored as given. Any other value is lowered with the
            // invariant culture, so "AbC" is stored as "abc" and the result does not depend on the
            // machine's locale.
            _fromAddress = value;
            if (!string.IsNullOrEmpty(_fromAddress))
            {
                _fromAddress = _fromAddress.ToLower(CultureInfo.InvariantCulture);
            }
        }
    }

    private string _location = string.Empty;

    public string Location
    {
        get => _location;
        set => _location = value;
    }

    /// <summary>
    /// Start and end default to DateTimeUtility.EpochTime rather than DateTime.MinValue, so an item
    /// whose times were never assigned carries that epoch value.
    /// </summary>
    private DateTime _startTime = DateTimeUtility.EpochTime;

    public DateTime StartDate
    {
        get => _startTime;
        set => _startTime = value;
    }

    private DateTime _endTime = DateTimeUtility.EpochTime;

    public DateTime EndDate
    {
        get => _endTime;
        set => _endTime = value;
    }

    /// <summary>
    /// The all-day start and end are kept as separate strings beside the DateTime pair, and nothing
    /// in this class keeps them in step with StartDate or EndDate.
    /// </summary>
    private string _allDayStartDateString = string.Empty;

    public string AllDayStartDateString
    {
        get => _allDayStartDateString;
        set => _allDayStartDateString = value;
    }

    private string _allDayEndDateString = string.Empty;

    public string AllDayEndDateString
    {
        get => _allDayEndDateString;
        set => _allDayEndDateString = value;
    }

    private string _commonId = string.Empty;

    [LongText(true)]
    public string CommonId
    {
        get => _commonId;
        set => _commonId = value;
    }

    private bool _allDay;

    public bool AllDay
    {
        get => _allDay;
        set => _allDay = value;
    }

    private bool _private;

    public bool Private
    {
        get => _private;
        set => _private = value;
    }

    private bool _accepted;

    public bool Accepted
    {
        get => _accepted;
        set => _accepted = value;
    }

    private bool _showBusy;

    public bool ShowBusy
    {
        get => _showBusy;
        set => _showBusy = value;
    }

    private bool _reminder;

    public bool Reminder
    {
        get => _reminder;
        set => _reminder = value;
    }

    private FreeBusyType _freeBusyType;

    public FreeBusyType FreeBusyType
    {
        get => _freeBusyType;
        set => _freeBusyType = value;
    }

    private bool _isOwner;

    public bool IsOwner
    {
        get => _isOwner;
        set => _isOwner = value;
    }

    private string _tzId = string.Empty;

    public string TzId
    {
        get => _tzId;
        set => _tzId = value;
    }

    private string _endTzId = string.Empty;

    public string EndTzId
    {
        get => _endTzId;
        set => _endTzId = value;
    }

    private string _windowsTzId = string.Empty;

    public string WindowsTzId
    {
        get => _windowsTzId;
        set => _windowsTzId = value;
    }

    private int _messageSize;

    public int MessageSize
    {
        get => _messageSize;
        set => _messageSize = value;
    }

    private string _calendarName = string.Empty;

    public string CalendarName
    {
        get => _calendarName;
        set => _calendarName = value;
    }

    private Priority _priority = Priority.None;

    public Priority Priority
    {
        get => _priority;
        set => _priority = value;
    }

    private AppointmentPrivacy _appointmentPrivacy = AppointmentPrivacy.Default;

    public AppointmentPrivacy Visibility
    {
        get => _appointmentPrivacy;
        set => _appointmentPrivacy = value;
    }

    private string _textContent = string.Empty;

    [LongText(true)]
    public string TextContent
    {
        get => _textContent;
        set => _textContent = value;
    }

    private string _htmlContent = string.Empty;

    [LongText(true)]
    public string HtmlContent
    {
        get => _htmlContent;
        set => _htmlContent = value;
    }

    /// <summary>
    /// Sequence stays -1 until assigned, which differs from every non-negative sequence number.
    /// </summary>
    private int _sequence = -1;

    public int Sequence
    {
        get => _sequence;
        set => _sequence = value;
    }

    /// <summary>
    /// The list fields start as empty lists, but their setters accept any value, so code reading
    /// them after an assignment cannot assume a non-null list.
    /// </summary>
    private List<ModifiedInstance> _modifiedInstances = [];

    public List<ModifiedInstance> ModifiedInstances
    {
        get => _modifiedInstances;
        set => _modifiedInstances = value;
    }

    /// <summary>
    /// Attachments is the only list declared nullable, and HasAttachments treats null and an empty
    /// list alike.
    /// </summary>
    private List<ItemAttachment>? _attachments = [];

    [SerializeAs(SerializeAsType.Json)]
    public List<ItemAttachment>? Attachments
    {
        get => _attachments;
        set => _attachments = value;
    }

    private List<ColoredCategory> _categories = [];

    public List<ColoredCategory> Categories
    {
        get => _categories;
        set => _categories = value;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads the stored record with this id into this same instance and returns whatever
    /// _dbAccess.Load reports. The accessor is not created here, so _dbAccess must already be set.
    /// </summary>
    public override bool Load(string id)
    {
        return _dbAccess.Load(this, id);
    }


    private bool _isAttachment;

    public bool IsAttachment
    {
        get => _isAttachment;
        set => _isAttachment = value;
    }

    /// <summary>
    /// Computed from Attachments on every read and never stored. It is true only when the list
    /// exists and holds at least one item.
    /// </summary>
    [NotPersistable]
    public bool HasAttachments => Attachments is { Count: > 0 };

    #endregion

    public static DateTime Truncate(DateTime dateTime)
    {
        // Subtracts the ticks past the last whole second. With TicksPerSecond at 10,000,000, a
        // value of 10,000,003 ticks loses 3 and becomes 10,000,000. AddTicks keeps the DateTime's
        // Kind.
        return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
    }
}
