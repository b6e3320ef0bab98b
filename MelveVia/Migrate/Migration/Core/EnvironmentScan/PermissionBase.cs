/*
 * Base type holding only an ItemId string, settable after construction.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public class PermissionBase
    {
        public PermissionBase()
        {
		}

		public string ItemId { get; set; }
    }
}
