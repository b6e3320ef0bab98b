namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A platform connection with the number of projects that use it.
/// </summary>
public class PlatformConnectionWithProjectCountEntry : PlatformConnectionEntry
{
    public int NumberOfConnectedProjects { get; set; }
}
