namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The order in which a repository sorts a list.
/// </summary>
public enum SortingDirection
{
    Asc,
    Desc
}
