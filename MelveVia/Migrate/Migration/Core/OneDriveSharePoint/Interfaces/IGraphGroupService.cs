/*
 * Declares a group test by email and domain, and an admin-membership removal check driven by a
 * user configuration.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IGraphGroupService
    {
        void TestO365Group(string o365GroupEmail, string domain);

        void CheckRemoveAdminO365Group(UserConfiguration userConfiguration);
    }
}
