namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Marks a stored record of a failed item.
/// </summary>
public interface IFailedItem
{
}
