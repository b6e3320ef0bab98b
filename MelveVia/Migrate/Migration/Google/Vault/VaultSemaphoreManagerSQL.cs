using Medallion.Threading;
using Medallion.Threading.SqlServer;

using System;
using System.Data.Common;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.PostgreSql;

using Microsoft.Data.SqlClient;

using Npgsql;

namespace MelveVia.Migrate.Migration.Google.Vault {
	/// <summary>
	/// An implementation of <see cref="VaultSemaphoreManagerBase"/> that uses a SQL database as the distributed semaphore.
	/// </summary>
	public class VaultSemaphoreManagerSQL : VaultSemaphoreManagerBase {
		/// <summary>
		/// Initializes a new instance of <see cref="VaultSemaphoreManagerSQL"/> class.
		/// </summary>
		public VaultSemaphoreManagerSQL(Configuration configuration) : base(configuration) {
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			Initialize(configuration);
		}

		private void Initialize(Configuration configuration) {
			// Hashing the service account email keeps the semaphore name short and fixed in length
			// while still giving each account its own slots.
			var serviceAccountEmailSha1 = StringUtil.SHA1(configuration.ExportGoogleServiceAccountEmail);
			String _connectionString = null;
			if (configuration.DatabaseProvider == DatabaseProvider.sqlserver) {
				var builder = new SqlConnectionStringBuilder(configuration.SqlConnectionString);

				_connectionString = builder.ConnectionString;
			}
			else {
				// For the non SQL Server provider the string is only passed through an
				// NpgsqlConnection to read it back; that connection is never opened. The
				// semaphores are then PostgreSQL's, as VaultSemaphoreManagerPostgreSql builds them.
				var builder = new NpgsqlConnection(configuration.SqlConnectionString);
				_connectionString = builder.ConnectionString;
				_semaphoreMatter = new PgDistributedSemaphore("Global\\GoogleVaultMatterSemaphore-" + serviceAccountEmailSha1, 60, () => new NpgsqlConnectionWrapper(_connectionString), 10);
				_semaphoreExport = new PgDistributedSemaphore("Global\\GoogleVaultExportSemaphore-" + serviceAccountEmailSha1,
					configuration.GoogleVaultExportConcurrentExportLimit, () => new NpgsqlConnectionWrapper(_connectionString), 10);
				return;
			}

			// The matter semaphore is capped at 60 concurrent holders. An infinite keepalive
			// cadence means the held connection is never pinged to keep it alive.
			_semaphoreMatter = new SqlDistributedSemaphore("Global\\GoogleVaultMatterSemaphore-" + serviceAccountEmailSha1, 60, _connectionString, options => options.KeepaliveCadence(System.Threading.Timeout.InfiniteTimeSpan));
			// The export limit comes from configuration, and every process using the same account
			// email and database shares this cap.
			_semaphoreExport = new SqlDistributedSemaphore("Global\\GoogleVaultExportSemaphore-" + serviceAccountEmailSha1,
				configuration.GoogleVaultExportConcurrentExportLimit, _connectionString, options => options.KeepaliveCadence(System.Threading.Timeout.InfiniteTimeSpan));
		}
	}
}
