using System;

namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// Which store holds the Vault semaphore used to coordinate workers.
    /// </summary>
    public enum GoogleVaultSemaphoreDatastoreMethod
    {
        None,
        Redis,
        WaitHandle,
        /// <summary>
        /// The member stays so that stored values still read back; at runtime it is treated as
        /// PostgreSql.
        /// </summary>
        [Obsolete("SQLServer is no longer supported. Treated as PostgreSql at runtime.")]
        SQLServer,
        PostgreSql,

        // Values that callers name and that had no member of their own.
        PostgreSqlKeyStore = 5,
    }
}
