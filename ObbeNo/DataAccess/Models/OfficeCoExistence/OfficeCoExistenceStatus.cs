namespace ObbeNo.DataAccess.Models.OfficeCoExistence;

/// <summary>
/// The state of the co-existence set-up between two Microsoft 365 domains.
/// </summary>
public enum OfficeCoExistenceStatus
{
    Idle,

    // The steps of a set-up under way, in their order.
    GettingRelationships,
    CreatingRelationship,
    GettingMailContacts
}
