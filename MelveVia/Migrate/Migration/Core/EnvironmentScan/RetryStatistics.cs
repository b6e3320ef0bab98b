using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// Retry Statistics.
    /// </summary>
    public class RetryStatistics
    {
        #region Fields:

        /// <summary>
        /// Standard Nlog logger implementation.
        /// </summary>
        private readonly Logger _log = LogManager.GetLogger(nameof(RetryStatistics));

        /// <summary>
        /// Application name.
        /// </summary>
        private readonly string _applicationName;


        /// <summary>
        /// File Scan Error IDb Access. Provides database operations to access entities from SQLiteDb database.
        /// </summary>
        private readonly IDbAccess _fileDbAccess;

        
        /// <summary>
        /// Mail Scan Error IDb Access. Provides database operations to access entities from SQLiteDb database.
        /// </summary>
        private readonly IDbAccess _emailDbAccess;

        #endregion
        
        #region Constructors:

        /// <summary>
        /// Retry Statistics Constructor.
        /// </summary>
        /// <param name="configuration">The application configuration details.</param>
        /// <param name="dbAccessCreator">Defines operations for creating <see cref="IDbAccess"/> instances for accessing a database.</param>
        public RetryStatistics(Configuration configuration, IDbAccessCreator dbAccessCreator)
        {
            // Both arguments are checked before configuration is dereferenced below.
            ThrowIf.Argument.IsNull(dbAccessCreator, nameof(dbAccessCreator));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));


            _applicationName = configuration.ApplicationName;

            // Create database access instances for File Scan & Mail Scan Statistically tracked failures.
            _fileDbAccess = dbAccessCreator.Create(configuration, typeof(Statistics.File.ScanErrorEntity), _applicationName, true, false);
            _fileDbAccess = dbAccessCreator.Create(configuration, typeof(Statistics.File.ScanErrorEntity), _applicationName, true, false);
            // Mail errors live in a store of their own, separate from file errors.
            _emailDbAccess = dbAccessCreator.Create(configuration, typeof(Statistics.Mail.EmailScanErrorEntity), _applicationName, true, false);
            _fileDbAccess = dbAccessCreator.Create(configuration, typeof(Statistics.File.ScanErrorEntity), _applicationName, true, false);
        }

        #endregion

        
        /// <summary>
        /// Gets a list of failed Email UserIds.
        /// </summary>
        /// <returns>
        /// A list of failed E-Mail UserIds.
        /// </returns>
        public List<string> GetFailedEmailUsers()
        {
            // Build the database constraint 'UserLevelError'.
            var constraints = new List<DbConstraint>()
            {
                new()
                {
                    // Filters to errors flagged as user-level, so errors that are not user errors
                    // are excluded.
                    Name = nameof(Statistics.Mail.EmailScanErrorEntity.UserLevelError),
                    Value = true
                }
            };

            // Return the distinct UserId on all failed E-Mail user errors.
            return _emailDbAccess
                .GetObjects<Statistics.Mail.EmailScanErrorEntity>(constraints, null, false, -1) // Get all objects without paging.
                .Select(e => e.UserId) // Select UserIds.
                .Distinct() // Remove duplicates.
                .ToList();
        }


        /// <summary>
        /// Gets a list of failed File UserIds.
        /// </summary>
        /// <returns>
        /// A list of failed File UserIds.
        /// </returns>
        public List<string> GetFailedFileUsers()
        {
            // Build the database constraint 'UserLevelError'.
            var constraints = new List<DbConstraint>()
            {
                new()
                {
                    Name = nameof(Statistics.File.ScanErrorEntity.UserLevelError),
                    Value = true
                }
            };

            // Return the distinct UserId on all failed File user errors.
            return _fileDbAccess
                .GetObjects<Statistics.File.ScanErrorEntity>(constraints, null, false, -1) // Get all objects without paging.
                .Select(e => e.UserId) // Select UserIds.
                .Distinct() // Remove duplicates.
                .ToList();
        }


        /// <summary>
        /// Get Total Number Of Failed Users.
        /// </summary>
        /// <returns>
        /// The Total Number Of Failed Users.
        /// </returns>
        public int GetTotalNumberOfFailedUsers()
        {
            // A user who failed both file and mail scans is counted twice, since the two lists are
            // not merged.
            var failedFileCount = GetFailedFileUsers()?.Count;
            var failedEmailCount = GetFailedEmailUsers()?.Count;

            // The null-coalescing operator applies to the whole sum: if either count were null the
            // result is 0, not the other count.
            return failedFileCount + failedEmailCount ?? 0;
        }
    }
}
