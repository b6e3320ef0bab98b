namespace ObbeNo.DataAccess.Repositories.Interfaces;

/// <summary>
/// Values the programs share through the database, one per AppMetadataType.
/// </summary>
public partial interface IAppMetadataRepository
{
}
