/*
 * Reports a fixed mode: MaasMigration always returns false.
 */
using MelveVia.Migrate.Common.DI.MaaS;

namespace MelveVia.Migrate.Migration.Core.MaaS
{
	public class MigrationMode : IMigrationMode
	{
		public bool MaasMigration => false;
	}
}
