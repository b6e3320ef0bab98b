/*
 * Checks two rules of the Exchange import. GroupHelper.GetGroupId turns a group name into an
 * address in the import domain. SemaphoreLocker.LockAndExecute runs an action under a gate looked
 * up by name. Callers whose predicate returns true, or who pass a null predicate, take the gate
 * and run one at a time. A false predicate runs the action without waiting, and a caller that
 * cannot take the gate within its wait gets a TimeoutException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.ExchangeWS;
using Xunit;

namespace MelveVia.Tests.Microsoft
{
    // Rules of the Exchange import side: the group addresses it creates and the gate that lets
    // one large mail batch upload at a time.
    public class ExchangeImportTests
    {
        /// <summary>
        /// A bare name gets "@" plus the domain; a name that already holds an address is kept; an
        /// empty domain leaves the name as it is.
        /// </summary>
        [Theory]
        [InlineData("sales", "contoso.com", "sales@contoso.com")]
        [InlineData("sales@fabrikam.com", "contoso.com", "sales@fabrikam.com")]
        [InlineData("sales", "", "sales")]
        public void A_group_is_known_by_its_address_in_the_import_domain(string name, string domain, string expected)
        {
            Assert.Equal(expected, GroupHelper.GetGroupId(name, domain));
        }

        [Fact]
        public void Large_batches_upload_one_at_a_time()
        {
            // running counts uploads in progress; most keeps the highest value running ever
            // reached.
            int running = 0, most = 0;
            void Upload()
            {
                var now = Interlocked.Increment(ref running);
                InterlockedMax(ref most, now);
                // Keeps each upload in progress long enough that parallel calls would overlap if
                // the gate let them through.
                Thread.Sleep(30);
                Interlocked.Decrement(ref running);
            }

            // Gates are shared by name, so a fresh name keeps this test's gate apart from every
            // other test's.
            var gate = "large-batch-" + Guid.NewGuid();
            Parallel.For(0, 6, _ => SemaphoreLocker.LockAndExecute(gate, -1, Upload, () => true, string.Empty, -1));

            // A peak of 1 means no two of the six parallel uploads ever ran together.
            Assert.Equal(1, most);
        }

        [Fact]
        public void Small_batches_do_not_wait_for_the_gate()
        {
            var gate = "small-batch-" + Guid.NewGuid();
            var ran = false;
            using var holding = new ManualResetEventSlim();
            using var release = new ManualResetEventSlim();
            // The holder takes the gate with a null predicate, signals holding once inside, and
            // then blocks until release is set.
            var holder = Task.Run(() => SemaphoreLocker.LockAndExecute(gate, 1, () => { holding.Set(); release.Wait(); }, null, string.Empty, -1));
            holding.Wait();

            // With the predicate returning false, this call runs at once although the gate is
            // still held.
            SemaphoreLocker.LockAndExecute(gate, 1, () => ran = true, () => false, string.Empty, -1);
            // While the gate is held, a call that must take it gives up after its wait.
            Assert.Throws<TimeoutException>(() => SemaphoreLocker.LockAndExecute(gate, 1, () => { }, () => true, string.Empty, 50));

            // Releasing and then waiting for the holder lets it leave the gate before the test
            // ends.
            release.Set();
            holder.Wait();
            Assert.True(ran);
        }

        /// <summary>
        /// Raises target to value if value is larger, safely under races. It rereads target each
        /// round and stops once target is at least value or the swap succeeds. If another thread
        /// changed target between the read and the swap, CompareExchange returns that newer value
        /// and the loop retries. Example: target 1, value 2 sets 2; target 3, value 2 stops at
        /// once.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }
    }
}
