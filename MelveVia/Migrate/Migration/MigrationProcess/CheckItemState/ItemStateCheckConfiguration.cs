using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
	/// <summary>
	/// What the item state check runs with: the controller's flags for this start, and the batch's
	/// configuration, whose check and create settings it reads.
	/// </summary>
	public class ItemStateCheckConfiguration
	{
		public bool CheckItemsOnly { get; set; }

		public bool SystemAddressBook { get; set; }

		public bool Stopped { get; set; }

		public Configuration Configuration { get; set; }

		public bool CheckItemsExist => Configuration.CheckUsersExist;

		public bool CreateUsers => Configuration.CreateUsers;

		public bool CheckServicesEnabled => Configuration.CheckServicesEnabled;

		public MigrationPlatformImport MigrationPlatformImport => Configuration.MigrationPlatformImport;
	}
}
