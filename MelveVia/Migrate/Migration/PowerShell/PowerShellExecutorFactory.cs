/*
 * Keeps static pools of PowerShellExecuter keyed by domain, with separate "domain:0" and
 * "domain:multi" keys for single and multi pools. A pool is built the first time its key is
 * requested and is served through RoundRobin. Disposing a key disposes every executor in its pool
 * and removes the entry, so the next request builds a fresh pool. All access to the dictionary is
 * serialized by one lock.
 */
using MelveVia.Migrate.Common;

// ReSharper disable CheckNamespace

namespace MelveVia.Migrate.Migration.PowerShell
{
    public class PowerShellExecutorFactory
    {
        public const int MAX_EXECUTORS = 1;

        /// <summary>
        /// Key is the domain with a ":0" or ":multi" suffix. The value holds the executors created
        /// for that key.
        /// </summary>
        static readonly Dictionary<string, RoundRobin<PowerShellExecuter>> PowerShellExecuters = new Dictionary<string, RoundRobin<PowerShellExecuter>>();
        static readonly object Locker = new object();

        public static PowerShellExecuter GetSingleExecutor(string domain)
        {
            return GetExecutor($"{domain}:0", 1);
        }
        public static PowerShellExecuter GetMultiExecutor(string domain, int maxExecutors = MAX_EXECUTORS)
        {
            return GetExecutor($"{domain}:multi", maxExecutors);
        }

        public static IEnumerable<PowerShellExecuter> GetAllSingleExecutors(string domain)
        {
            return GetAllExecutors($"{domain}:0", 1);
        }

        public static IEnumerable<PowerShellExecuter> GetAllMultiExecutors(string domain, int maxExecutors = MAX_EXECUTORS)
        {
            return GetAllExecutors($"{domain}:multi", maxExecutors);
        }

        public static void DisposeSingleExecutor(string domain)
        {
            DisposeExecutor($"{domain}:0");
        }
        public static void DisposeMultiExecutor(string domain)
        {
            DisposeExecutor($"{domain}:multi");
        }

        /// <summary>
        /// maxExecutors matters only when the key is first created. Later calls with a different
        /// count reuse the existing pool unchanged.
        /// </summary>
        static PowerShellExecuter GetExecutor(string domain, int maxExecutors)
        {
            lock (Locker)
            {
                if (!PowerShellExecuters.ContainsKey(domain))
                {
                    PowerShellExecuters[domain] = Create(maxExecutors);
                }

                return PowerShellExecuters[domain].GetNextItem();
            }
        }

        static IEnumerable<PowerShellExecuter> GetAllExecutors(string domain, int maxExecutors)
        {
            lock (Locker)
            {
                if (!PowerShellExecuters.ContainsKey(domain))
                {
                    PowerShellExecuters[domain] = Create(maxExecutors);
                }

                return PowerShellExecuters[domain].GetAllItems();
            }
        }

        /// <summary>
        /// An unknown key is ignored. Each executor's runspace is closed before the key is removed.
        /// </summary>
        static void DisposeExecutor(string domain)
        {
            lock (Locker)
            {
                if (!PowerShellExecuters.ContainsKey(domain)) return;
                foreach (var executor in PowerShellExecuters[domain].GetAllItems())
                {
                    executor.Dispose();
                }
                PowerShellExecuters.Remove(domain);
            }
        }

        /// <summary>
        /// Executors are only constructed here; each one opens its runspace on its own first
        /// pipeline call. A maxExecutors of zero or less gives an empty list.
        /// </summary>
        static RoundRobin<PowerShellExecuter> Create(int maxExecutors)
        {
            var executers = new List<PowerShellExecuter>();
            for (var i = 0; i < maxExecutors; i++)
            {
                executers.Add(new PowerShellExecuter());
            }
            return new RoundRobin<PowerShellExecuter>(executers);
        }
    }
}
