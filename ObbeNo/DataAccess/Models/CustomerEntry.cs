namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A customer (tenant) of the portal: its users, projects and connections belong to it.
/// </summary>
public class CustomerEntry
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Where the customer's migration logs are sent; empty when centralised logging is off.
    /// </summary>
    public string? CloudLoggingUrl { get; set; }
}
