namespace ObbeNo.DataAccess.Repositories.Interfaces;

/// <summary>
/// Registered by the migration service; no code of its own calls it yet.
/// </summary>
public interface ILargeFileUploadRepository
{
}
