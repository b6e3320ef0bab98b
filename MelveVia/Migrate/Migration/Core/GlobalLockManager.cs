namespace MelveVia.Migrate.Migration.Core
{
    using System;
    using System.Text;
    using System.Threading;

    using MelveVia.Migrate.Common;

    using NLog;

    /// <summary>
    /// The global lock manager.
    /// </summary>
    public class GlobalLockManager : IGlobalLockManager
    {
        public GlobalLockManager()
        {
        }
        /// <summary>
        ///     The logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(nameof(GlobalLockManager));

        /// <summary>
        ///     Characters (in addition to alphanumeric characters) that are kept in file system lock titles.
        /// </summary>
        private static readonly char[] illegalFileNameChars = { '-', '+', ',', ';', '#', '^', '\'', '{', '}', '[', ']' };

        public static readonly string ORIGIN_LOCK_ID = nameof(ORIGIN_LOCK_ID);

        public static readonly string MIGRATING_USER = nameof(MIGRATING_USER);

        /// <summary>
        /// Aquire a lock for the document.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="userEmail">
        /// The user email.
        /// </param>
        /// <param name="platformExport">
        /// The platform export.
        /// </param>
        /// <param name="providedLockId">
        /// The provided lock id.
        /// </param>
        /// <param name="forceDistributedLock">
        /// force lock against redis
        /// </param>
        /// <returns>
        /// The <see cref="GlobalLock"/>.
        /// </returns>
        public GlobalLock AquireLock(InternalDocument document, string userEmail, MigrationPlatformExport platformExport, string providedLockId = null, bool forceDistributedLock = false)
        {
            var start = DateTime.Now;
            string lockTitle = GetDocumentLockTitle(document, platformExport, providedLockId);

            // The Global prefix makes the mutex visible across sessions on the machine; hashing
            // gives a fixed-length name from any title.
            var mutexId = $"Global\\{StringUtil.SHA1(lockTitle)}";
            logger.Trace("Attempting to get mutex {0}", mutexId);
            // Blocks until the mutex is held; the returned mutex is owned by this thread.
            var mux = MutexLocker.GetAndWait(mutexId);

            logger.Trace("Aquired mutex {0}", mutexId);

            try
            {
                return this.GetPlatformLock(document, userEmail, lockTitle, mux, start, forceDistributedLock);
            }
            catch (Exception e)
            {
                logger.Warn(e, "Exception aquiring lock, releasing mutex {0}", mutexId);
                // On failure the mutex must be released here, since no GlobalLock exists to do it
                // on dispose.
                mux.ReleaseMutex();
                mux.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Gets the lock title of the document.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="platformExport">
        /// The platform export.
        /// </param>
        /// <param name="providedLockId">
        /// The provided lock id.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string GetDocumentLockTitle(InternalDocument document, MigrationPlatformExport platformExport, string providedLockId)
        {
            string source;

            // A shortcut locks on its target, so a shortcut and the file it points to share a
            // lock.
            if (document.IsShortcut)
            {
                source = document.TargetFileId;
            }
            else
            {
                source = document.OriginalLocation;
            }

            string lockTitle;
            if (platformExport == MigrationPlatformExport.FileSystem)
            {
                // File system exports lock on a hash of the location rather than a sanitised
                // title.
                lockTitle = GetMetadataId(providedLockId ?? source);
            }
            else
            {
                lockTitle = GetLockTitle(providedLockId ?? source, platformExport);
            }

            return lockTitle;
        }

        /// <summary>
        /// The get platform lock.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="userEmail">
        /// The user email.
        /// </param>
        /// <param name="lockTitle">
        /// The lock title.
        /// </param>
        /// <param name="mutex">
        /// The mutex.
        /// </param>
        /// <param name="start">
        /// The start.
        /// </param>
        /// <returns>
        /// The <see cref="GlobalLock"/>.
        /// </returns>
        public virtual GlobalLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, Mutex mutex, DateTime start, bool forceDistributedLock)
        {
            return new GlobalLock(lockTitle, mutex);
        }

        /// <summary>
        /// The get lock title.
        /// </summary>
        /// <param name="originLocation">
        /// The origin location.
        /// </param>
        /// <param name="platformExport">
        /// The platform export.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetLockTitle(string originLocation, MigrationPlatformExport platformExport)
        {
            var contentsTitle = new StringBuilder();

            foreach (var c in originLocation)
            {
                if (char.IsLetterOrDigit(c))
                {
                    // Never true: char.IsLetterOrDigit is false for '.' and ',', so those reach
                    // the final branch and still become '_'.
                    if (c == '.' || c == ',')
                    {
                        contentsTitle.Append('_');
                    }
                    else
                    {
                        contentsTitle.Append(c);
                    }
                }
                else if (c == '\'')
                {
                    // Apostrophes are dropped entirely instead of replaced.
                    contentsTitle.Append(string.Empty);
                }

                // Hyphens are allowed in Dropbox file/folder names. This special case allows us to migrate two
                // folders named "foo" and "foo-bar".
                // Ex: if "foo-bar-something" gets recursively mapped to "foo--something" and "foo-bar-something"
                // is a folder under "foo", then we will fail to migrate the folders since there are two folders
                // with a title of "foo-bar".
                else if (platformExport == MigrationPlatformExport.Dropbox && c == '-')
                {
                    contentsTitle.Append('-');
                }
                else if (platformExport == MigrationPlatformExport.FileSystem && illegalFileNameChars.Contains(c))
                {
                    contentsTitle.Append(c);
                }
                else
                {
                    contentsTitle.Append('_');
                }
            }

            var lockTitle = contentsTitle.ToString();

            // Titles over 79 UTF-8 bytes are replaced by their hash, so a long title and its
            // hash-shaped twin can collide only through SHA1.
            if (Encoding.UTF8.GetByteCount(lockTitle) > 79)
            {
                lockTitle = StringUtil.SHA1(lockTitle);
            }

            // The suffix is appended after hashing, so every title ends in _LOCK.
            lockTitle = string.Format("{0}_LOCK", lockTitle);

            return lockTitle;
        }

        /// <summary>
        /// The get metadata id.
        /// </summary>
        /// <param name="originLocation">
        /// The origin location.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetMetadataId(string originLocation)
        {
            return StringUtil.SHA1(originLocation);
        }
    }
}
