namespace ObbeNo.Common.Models;

/// <summary>
/// The order of a sorted list; Unspecified leaves the list in its natural order. ASC and Desc
/// are the spellings some callers use.
/// </summary>
public enum SortDirection
{
    Unspecified,
    Ascending,
    Descending,
    ASC = Ascending,
    Desc = Descending
}
