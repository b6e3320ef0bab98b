namespace ObbeNo.DataAccess.Repositories.Interfaces;

/// <summary>
/// Registered by the programs; no code of theirs calls it yet.
/// </summary>
public partial interface INotificationRepository
{
}
