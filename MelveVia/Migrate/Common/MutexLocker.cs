using NLog;
using System;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Runs work under named system mutexes so that separate processes serialize on the same name.
    /// </summary>
    public class MutexLocker
    {
        private static readonly Logger logger;
        public const string StatsMutexTemplate = @"Global\ObbeNo.MigrationStats.Processor.{0}";
        public const string DocumentMutexId = @"Global\ObbeNo.Document.";
        private static MutexSecurity mutexAccess;

        static MutexLocker()
        {
            logger = LogManager.GetLogger("MutexLocker");

            // The rule grants full control to everyone, so processes running as different accounts
            // can open the same global mutex. It is a Windows ACL; elsewhere the mutex has none.
            if (!OperatingSystem.IsWindows()) return;
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mutexAccess = new MutexSecurity();
            mutexAccess.AddAccessRule(rule);
        }

        /// <summary>
        /// Gets the name of the domain DB mutex.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <returns>Mutex name</returns>
        public static string GetDomainDbMutexName(string domain)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            // Lower-casing the domain gives one mutex per domain whatever its case. The "Global\"
            // prefix is kept when the name is sanitized, so the mutex is shared by every session.
            return "Global\\DomainDb_" + domain.ToLowerInvariant();
        }

        public static T LockAndExecute<T>(Func<T> func, string mutexName, int waitTime = -1)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            T response;
            int retryTime = 0;
            // Sanitizing turns every slash and backslash into "_", except the backslash of a
            // "Global\" prefix, which keeps the mutex shared by every session.
            mutexName = SanitizeMutexName(mutexName);
            using (Mutex mutex = Create(mutexName))
            {
                bool aquired = false;
                try
                {
                    try
                    {
                        // Polls without blocking. RetryWaiter decides how long to sleep and
                        // returns true when waitTime has run out.
                        while (!(aquired = mutex.WaitOne(0, false)))
                        {
                            if (RetryWaiter.Sleep(waitTime, ref retryTime))
                            {
                                // If the wait times out, the loop breaks with aquired false and
                                // func is not run.
                                break;
                            }
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex is owned by the thread that caught this, so it must
                        // still be released afterwards.
                        aquired = true;
                        logger.Trace("Mutex abandoned: {MutexName}", mutexName);
                    }
                    if (!aquired)
                    {
                        throw new TimeoutException("Mutex could not be obtained: " + mutexName);
                    }
                    response = func();
                }
                finally
                {
                    // Only a held mutex is released. ReleaseMutex throws if the calling thread
                    // does not own it.
                    if (aquired)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            return response;
        }

        public static void LockAndExecute(Action action, string mutexName, int waitTime = -1)
        {
            // Adapts the action to the generic overload by returning a dummy value.
            MutexLocker.LockAndExecute(() => { action(); return 0; }, mutexName, waitTime);
        }

        /// <summary>
        /// Wraps the action in a mutex. The action is aborted when the mutex cannot be obtained. 
        /// Returns true if the action could be started, returns false if the mutex has not been locked and the action 
        /// was not executed. Throws an exception if the mutex could not be obtained or if the action could not be excecuted.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="mutexName">Name of the mutex.</param>
        /// <returns></returns>
        public static bool ExecuteIfLockObtained(Action action, string mutexName)
        {
            mutexName = SanitizeMutexName(mutexName);
            using (Mutex mutex = Create(mutexName))
            {
                bool aquired = false;
                try
                {
                    // Tries once without waiting. If another holder has the lock, the action is
                    // skipped and the method returns false.
                    if (aquired = mutex.WaitOne(0, true))
                    {
                        action?.Invoke();
                        return true;
                    }
                }
                finally
                {
                    if (aquired)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Waits with no time limit. The caller receives the mutex while holding it and must
        /// release and dispose it.
        /// </summary>
        public static Mutex GetAndWait(string mutexName)
        {
            mutexName = SanitizeMutexName(mutexName);
            Mutex mutex = Create(mutexName);
            try
            {
                while (!mutex.WaitOne(0, false))
                {
                    //thread not freed - will save this thread for others
                    Thread.CurrentThread.Join(100);
                }
            }
            catch (AbandonedMutexException)
            {
            }
            return mutex;
        }

        private static Mutex Create(string name) => OperatingSystem.IsWindows() ? MutexAcl.Create(false, name, out _, mutexAccess) : new Mutex(false, name);

        private static string SanitizeMutexName(string input)
        {
            string prefix = input.StartsWith(@"Global\", StringComparison.Ordinal) ? @"Global\" : string.Empty;
            input = input.Substring(prefix.Length).Replace('\\', '_');
            input = input.Replace('/', '_');
            return prefix + input;
        }
    }
}
