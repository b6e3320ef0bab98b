/*
 * Pairs one item's manifest arguments with the provisioned container it belongs to. Both start as
 * null and are set by callers after construction.
 */
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    public class PackageWrapper
    {
        private ManifestArguments _manifestArguments;

        private IProvisionedMigrationContainersInfo _container;

        public PackageWrapper()
        {
        }

        public ManifestArguments ManifestArguments { get => _manifestArguments; set => _manifestArguments = value; }
        public IProvisionedMigrationContainersInfo Container { get => _container; set => _container = value; }
    }
}
