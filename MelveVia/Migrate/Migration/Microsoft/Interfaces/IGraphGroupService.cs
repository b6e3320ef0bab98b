/*
 * Tests an Office 365 group by email and domain, and checks admin removal per user configuration.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IGraphGroupService
{
    void TestO365Group(string o365GroupEmail, string domain);
    void CheckRemoveAdminO365Group(UserConfiguration userConfiguration);
}
