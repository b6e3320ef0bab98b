namespace ObbeNo.Common.Models;

/// <summary>
/// The columns that connection lists sort by, by name.
/// </summary>
public static class ConnectionSortingColumns
{
    public const string CreatedDate = nameof(CreatedDate);
}
