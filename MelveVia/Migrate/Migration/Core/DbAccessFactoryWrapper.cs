/*
 * Implements IDbAccessCreator in three steps: it null-checks the arguments, forwards each Create
 * overload to the static DbAccessFactory, and wraps the result in ExtendingDbAccess, so
 * connections that wrapper hands out first run the stored initialization commands. One command
 * list, fixed at construction, is shared by every access this instance creates. When the
 * three-argument constructor supplied a getter, the overload taking execPlanCaching skips the
 * configuration path. It instead builds an MsSql access from the connection string the getter
 * returns and the constructor's table name, in place of its own tableName argument.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core;

internal sealed class DbAccessFactoryWrapper : IDbAccessCreator
{
	private readonly IReadOnlyList<string> _initializationCommands;
	
	/// <summary>
	/// Null when the one-argument constructor is used, and that null sends the execPlanCaching
	/// overload to the configuration-based factory path.
	/// </summary>
	private readonly Func<Configuration, string> _customGetter;
	
	/// <summary>
	/// Read only together with _customGetter, where it takes the place of the caller's tableName.
	/// </summary>
	private readonly string _tableName;

	public DbAccessFactoryWrapper(IReadOnlyList<string> initializationCommands)
	{
		_initializationCommands = 
			initializationCommands ?? throw new ArgumentNullException(nameof(initializationCommands));
	}

	/// <summary>
	/// Chains to the first constructor, so the command list is null-checked before the getter and
	/// table name.
	/// </summary>
	public DbAccessFactoryWrapper(IReadOnlyList<string> initializationCommands, Func<Configuration, string> customGetter, string tableName)
		: this(initializationCommands)
	{
		_customGetter = customGetter ?? throw new ArgumentNullException(nameof(customGetter));
		_tableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
	}

	public IDbAccess Create(Configuration configuration, Type type, bool doCheck,
		bool skipMigrations = false)
	{
		if (configuration == null)
		{
			throw new ArgumentNullException(nameof(configuration));
		}

		if (type == null)
		{
			throw new ArgumentNullException(nameof(type));
		}

		return DecoratedDbAccess(DbAccessFactory.Create(configuration, type, doCheck,
			skipMigrations));
	}

	public IDbAccess Create(Configuration configuration, Type type, string tableName,
		bool doCheck, bool skipMigrations = false)
	{
		if (configuration == null)
		{
			throw new ArgumentNullException(nameof(configuration));
		}

		if (type == null)
		{
			throw new ArgumentNullException(nameof(type));
		}

		return DecoratedDbAccess(DbAccessFactory.Create(configuration, type, tableName,
			doCheck, skipMigrations));
	}

	public IDbAccess Create(DbContext dbContext, bool doCheck = true)
	{
		if (dbContext == null)
		{
			throw new ArgumentNullException(nameof(dbContext));
		}

		return DecoratedDbAccess(DbAccessFactory.Create(dbContext, doCheck));
	}

	public IDbAccess Create(Configuration configuration, Type type, string tableName,
		bool execPlanCaching,
		bool doCheck, bool skipMigrations)
	{
		if (configuration == null)
		{
			throw new ArgumentNullException(nameof(configuration));
		}

		if (type == null)
		{
			throw new ArgumentNullException(nameof(type));
		}

		// The getter runs on every call to this overload, receives the configuration, and its
		// string goes to BuildDbAccess as the connection string.
		if (_customGetter != null)
		{
			return DecoratedDbAccess(
				DbAccessFactory.BuildDbAccess(CmtDbType.MsSql,
					_customGetter.Invoke(configuration), _tableName, type, execPlanCaching,
					skipMigrations));
		}
		
		return DecoratedDbAccess(
			DbAccessFactory.Create(configuration, type, tableName, execPlanCaching,
				doCheck, skipMigrations));
	}

	public IDbAccess Create(DatabaseProvider databaseProvider, string connectionString,
		string tableName, Type type, bool doCheck,
		bool skipMigrations = false)
	{
		if (connectionString == null)
		{
			throw new ArgumentNullException(nameof(connectionString));
		}

		if (tableName == null)
		{
			throw new ArgumentNullException(nameof(tableName));
		}

		if (type == null)
		{
			throw new ArgumentNullException(nameof(type));
		}

		return DecoratedDbAccess(DbAccessFactory.BuildDbAccess(databaseProvider,
			connectionString, tableName, type, doCheck, skipMigrations));
	}

	/// <summary>
	/// Reads through the migration item repository that the program registers.
	/// </summary>
	public ObbeNo.Common.IExportUserDbClient CreateUserService()
	{
		// Resolves the repository from the DI provider and builds a new client on each call,
		// reading no state of this instance.
		return new ObbeNo.Common.ExportUserDbClient(MelveVia.Migrate.Common.DI.DIProvider.Resolve<ObbeNo.DataAccess.Repositories.Interfaces.IMigrationItemRepository>());
	}

	/// <summary>
	/// Every Create overload returns through here, so each result gets its own wrapper around the
	/// same command list.
	/// </summary>
	private IDbAccess DecoratedDbAccess(IDbAccess dbAccess)
	{
		return new ExtendingDbAccess(dbAccess, _initializationCommands);
	}
}
