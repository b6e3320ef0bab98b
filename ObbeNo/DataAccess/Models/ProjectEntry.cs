namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A migration project of a customer; <see cref="Domain"/> is the project's name.
/// </summary>
public class ProjectEntry
{
    public Guid Id { get; set; }

    public Guid CustomerId { get; set; }

    public string Domain { get; set; }

    public DateTime CreatedOn { get; set; }

    public Guid CreatedBy { get; set; }

    public bool IsArchived { get; set; }

    /// <summary>
    /// Set while the project lacks its source or its destination connection.
    /// </summary>
    public bool IncompleteConnections { get; set; }

    public bool MarkedForDeletion { get; set; }

    public string? LicenseKey { get; set; }

    /// <summary>
    /// The estimated time the rest of the project's migration takes, in seconds.
    /// </summary>
    public long? EstimatedTimeInSeconds { get; set; }
}
