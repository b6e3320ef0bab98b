using System;
using System.Threading;
using MelveVia.Migrate.Common;
using Xunit;

namespace MelveVia.Tests.Common
{
    // Every database call and most service calls run through the retry executer; the locks that
    // processes share wait through the same retry waiter.
    public class RetryTests
    {
        private static IRetryExecuter Executer(int retries) =>
            new RetryExecuterBase(new RetryExecuterManualConfiguration(retries, 1, 5));

        [Fact]
        public void Retries_until_the_action_succeeds()
        {
            int calls = 0;
            int result = Executer(3).Execute(() => ++calls < 3 ? throw new InvalidOperationException() : calls, "test");

            Assert.Equal(3, result);
        }

        [Fact]
        public void Non_retryable_error_stops_at_once_and_surfaces_its_inner_exception()
        {
            int calls = 0;
            var thrown = Assert.Throws<TimeoutException>(() => Executer(5).Execute<int>(() =>
            {
                calls++;
                throw new NonRetryableException(new TimeoutException("gone"));
            }, "test"));

            Assert.Equal(1, calls);
            Assert.Equal("gone", thrown.Message);
        }

        [Fact]
        public void Exhausted_retries_rethrow_the_last_error_with_the_collected_errors()
        {
            int calls = 0;
            var errors = new RetryErrorsData();
            var thrown = Assert.Throws<ImmediateRetryIgnoreErrorException>(() =>
                Executer(2).Execute<int>(() => { calls++; throw new ImmediateRetryIgnoreErrorException("again"); }, "test", errors));

            Assert.Equal(3, calls);
            Assert.Equal(2, errors.Errors.Count);
            Assert.Same(errors, thrown.Data["RetryErrorsData"]);
        }

        [Fact]
        public void A_lock_named_Global_is_the_mutex_that_every_session_shares()
        {
            // As GoogleAdminService names its cache lock. On Linux, as on Windows, only a "Global\"
            // name is one mutex for all login sessions; any other name is one per session.
            string name = @"Global\CTS-UserGroupCacheMutex-" + Guid.NewGuid().ToString("N") + ".example";

            Assert.True(MutexLocker.LockAndExecute(() => Mutex.TryOpenExisting(name, out _), name, 1000));
        }

        [Fact]
        public void Backoff_grows_with_the_retry_count_and_stops_at_the_cap()
        {
            int first = RetryHelper.GetBackoffTime(1, 100, 10000);
            int tenth = RetryHelper.GetBackoffTime(10, 100, 10000);
            int capped = RetryHelper.GetBackoffTime(60, 100, 2000);

            Assert.InRange(first, 130, 229);
            Assert.InRange(tenth, 1378, 1477);
            Assert.InRange(capped, 2000, 2099);
        }
    }
}
