namespace ObbeNo.DataAccess.Models;

/// <summary>
/// What was wrong with the result of a database read.
/// </summary>
public enum DbErrors
{
    NotFound
}
