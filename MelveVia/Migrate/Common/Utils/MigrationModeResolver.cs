/*
 * True only when DI resolves an IMigrationMode whose MaasMigration is true; a null resolution
 * reads as false.
 */
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.DI.MaaS;

namespace MelveVia.Migrate.Common.Utils;

public static class MigrationModeResolver
{
	public static bool IsMaasMigrationMode => DIProvider.Resolve<IMigrationMode>()?.MaasMigration == true;
}
