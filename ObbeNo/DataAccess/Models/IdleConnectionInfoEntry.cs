namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A connection to the database server that sits idle, as pg_stat_activity shows it.
/// </summary>
public class IdleConnectionInfoEntry
{
    public int Pid { get; set; }

    public string? UserName { get; set; }

    public string? ApplicationName { get; set; }

    public string? Query { get; set; }

    public TimeSpan IdleTime { get; set; }
}
