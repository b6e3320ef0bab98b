using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

namespace MelveVia.Migrate.Migration.ExchangeWS;

public partial class ExchangeImportMonitor
{
    /// <summary>
    /// The target mailbox's address: the import name with the Exchange import domain, the same
    /// address PreProcess signs in as. Groups and public folders go through the admin mailbox.
    /// </summary>
    public string GetUserStableId(UserConfiguration user)
    {
        return user.IsGroupOrPublicFolder()
            ? _configuration.ExchangeWsAdminName
            : AsUserEmailHelper.ImportExportAsEmailAddress(user.ImportName, _configuration.ExchangeWsDomainName);
    }
}
