/*
 * Answers whether a folder name belongs to a fixed set of reserved names, resolved once per
 * instance, and returns that set.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan;


public class ExchangeReservedFolderService : IReservedFolderService
{
    private readonly HashSet<string> _reservedFolders = new(new[]
    {
        StringResolver.GetString(1588471223), StringResolver.GetString(1588471203), StringResolver.GetString(1588471192), StringResolver.GetString(1588471188), StringResolver.GetString(1588471175),
        StringResolver.GetString(1588471409), StringResolver.GetString(1588471393), StringResolver.GetString(1588471390), StringResolver.GetString(1588471370), StringResolver.GetString(1588471346),
        StringResolver.GetString(1588471332), StringResolver.GetString(1588471298), StringResolver.GetString(1588471531)
    });

    /// <summary>
    /// The name is upper-cased with the invariant culture and then matched exactly against the
    /// stored entries. A null name throws before the lookup.
    /// </summary>
    public bool IsReservedFolderName(string folderName) => _reservedFolders.Contains(folderName.ToUpperInvariant());

    /// <summary>
    /// Each call returns a new list, in the set's enumeration order.
    /// </summary>
    public IList<string> GetReservedFolders() => _reservedFolders.ToList();
}
