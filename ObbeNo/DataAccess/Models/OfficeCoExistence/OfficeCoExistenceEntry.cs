namespace ObbeNo.DataAccess.Models.OfficeCoExistence;

/// <summary>
/// The co-existence state of a pair of domains; <see cref="Id"/> names the pair.
/// </summary>
public class OfficeCoExistenceEntry
{
    public string Id { get; set; }

    public OfficeCoExistenceStatus Status { get; set; }

    public DateTime? CompletedOn { get; set; }
}
