/// <summary>
/// Names and values of the Notes items that describe a calendar entry's repeats, as the recurrence
/// mapper reads them.
/// </summary>
internal static class AppointmentConstants
{
    public const string ITEM_REPEAT_HOW = "RepeatHow";
    public const string ITEM_REPEAT_DAYS = "RepeatWeekends";
    public const string ITEM_REPEAT_COUNT = "RepeatFor";
    public const string ITEM_REPEAT_FOR_UNIT = "RepeatForUnit";
    public const string ITEM_REPEAT_ADJUST = "RepeatAdjust";
    public const string ITEM_REPEAT_INTERVAL = "RepeatInterval";
    public const string ITEM_REPEAT_DATES = "RepeatDates";
    public const string ITEM_REPEAT_UNTIL = "RepeatUntil";
    public const string ITEM_REPEAT_UNIT = "RepeatUnit";
    public const string ITEM_BEGINNING = "StartDateTime";
    public const string ITEM_CLOSING = "EndDateTime";
    public const string ITEM_STARTDATES = "RepeatInstanceDates";
    public const string ITEM_ENDDATES = "EndDateTime";
    public const string ITEM_EXCEPTIONS_USING_ALTERED_TIMES = "CalendarDateTime";

    // Values of RepeatHow and of the repeat units.
    public const string REPEAT_FOR = "F";
    public const string REPEAT_FOREVER = "D";
    public const string REPEAT_WEEKLY = "W";
    public const string REPEAT_MONTHLY = "M";
    public const string REPEAT_YEARLY = "Y";
    public const string REPEAT_SINGLE = "C";
}
