/*
 * Always reports Postgre as the database provider; nothing is read from configuration.
 */
using MelveVia.Migrate.Common.DI;

namespace MelveVia.Migrate.Common.Utils;

public static class ConfigurationDatabaseProvider
{
	public static DatabaseProvider GetDatabaseProvider()
	{
		return DatabaseProvider.Postgre;
	}
}
