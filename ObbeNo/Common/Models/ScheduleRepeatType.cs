namespace ObbeNo.Common.Models;

/// <summary>
/// How often a batch scheduled for a date and time runs: once, or again every day or week from
/// that time on.
/// </summary>
public enum ScheduleRepeatType
{
    Once,
    Daily,
    Weekly
}
