/*
 * Wraps a call to a delegate that takes a reference-type request with argument checks, trace
 * logging and shared error handling. The four entry points differ only in being synchronous or
 * asynchronous and in returning a value or not. Each one validates its arguments, logs actionInfo,
 * invokes the delegate, then logs the elapsed milliseconds. Any exception, including a failed
 * check, is passed to LogErrorAndNotifyIsKeepTrackErrorsSet with the start time and then rethrown.
 * The deadline-tracking settings are fixed by the constructor for the life of the instance.
 */
using EnsureThat;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Utils
{
    public partial class GrpcServiceExecuter
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(GrpcServiceExecuter));
        public event EventHandler OnDeadlineErrorOverEvent;
        private readonly bool hasKeepTrackDeadlineTimeoutErrors;
        private readonly int timeoutToKeepErrorsInSeconds;
        /// <summary>
        /// Starts empty. A List is not thread-safe, so concurrent calls on one instance must reach
        /// it only under a lock such as locker.
        /// </summary>
        private readonly List<DateTime> deadlineExceptionDates;
        private readonly object locker = new object();
        /// <summary>
        /// The constructor always overwrites this initializer and maps a zero or negative argument
        /// back to 5.
        /// </summary>
        private readonly int maxDeadlineExceptions = 5;
        /// <summary>
        /// By default tracking is off, the window is 3600 seconds and the limit is 5 errors. For
        /// example, (true, 600, 0) tracks errors over ten minutes with a limit of 5.
        /// </summary>
        public GrpcServiceExecuter(
            bool keepTrackDeadlineTimeoutErrors = false,
            int timeoutToKeepErrorsInSeconds = 3600,
            int maxDeadlineExceptions = 5)
        {
            hasKeepTrackDeadlineTimeoutErrors = keepTrackDeadlineTimeoutErrors;
            deadlineExceptionDates = new List<DateTime>();
            this.timeoutToKeepErrorsInSeconds = timeoutToKeepErrorsInSeconds;
            this.maxDeadlineExceptions = maxDeadlineExceptions <= 0 ? 5 : maxDeadlineExceptions;
        }

        public async Task<TResponse> ExecuteAsync<TRequest, TResponse>(
            Func<TRequest, Task<TResponse>> action,
            TRequest request,
            string actionInfo) where TRequest : class
        {
            // The start time is taken before the try so the catch can pass it on even when the
            // argument checks fail.
            var actionTimer = DateTime.UtcNow;
            try
            {
                // The checks run inside the try, so a null action or request, or an empty
                // actionInfo, is logged by the same error path before it is rethrown.
                EnsureArg.IsNotNull(action, nameof(action));
                EnsureArg.IsNotNull(request, nameof(request));
                EnsureArg.IsNotNullOrEmpty(actionInfo, nameof(actionInfo));

                logger.Trace("{0}", actionInfo);

                // A faulted task throws when it is awaited here, so asynchronous failures are
                // caught and logged just like synchronous ones.
                var result = await action(request);
                var after = DateTime.UtcNow;
                // This trace carries the duration. A call that started 250 ms earlier logs 250.
                logger.Trace("{0} {1}",
                                    actionInfo, (after - actionTimer).TotalMilliseconds);

                return result;
            }
            catch (Exception e)
            {
                LogErrorAndNotifyIsKeepTrackErrorsSet(e, actionInfo, actionTimer);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Follows the same flow as the overload above, for calls that return no response.
        /// </summary>
        public async Task ExecuteAsync<TRequest>(
            Func<TRequest, Task> action,
            TRequest request,
            string actionInfo) where TRequest : class
        {
            var actionTimer = DateTime.UtcNow;
            try
            {
                EnsureArg.IsNotNull(action, nameof(action));
                EnsureArg.IsNotNull(request, nameof(request));
                EnsureArg.IsNotNullOrEmpty(actionInfo, nameof(actionInfo));

                logger.Trace("{0}", actionInfo);

                await action(request);

                var after = DateTime.UtcNow;
                logger.Trace("{0} {1}", actionInfo, (after - actionTimer).TotalMilliseconds);
            }
            catch (Exception e)
            {
                LogErrorAndNotifyIsKeepTrackErrorsSet(e, actionInfo, actionTimer);
                throw;
            }
        }

        /// <summary>
        /// Runs the delegate on the caller's thread and returns its result only when the delegate
        /// does not throw.
        /// </summary>
        public TResponse Execute<TRequest, TResponse>(
            Func<TRequest, TResponse> action,
            TRequest request,
            string actionInfo) where TRequest : class
        {
            var actionTimer = DateTime.UtcNow;
            try
            {
                EnsureArg.IsNotNull(action, nameof(action));
                EnsureArg.IsNotNull(request, nameof(request));
                EnsureArg.IsNotNullOrEmpty(actionInfo, nameof(actionInfo));
                logger.Trace("{0}", actionInfo);
                var result = action.Invoke(request);
                var after = DateTime.UtcNow;
                logger.Trace("{0} {1}", actionInfo, (after - actionTimer).TotalMilliseconds);
                return result;
            }
            catch (Exception e)
            {
                LogErrorAndNotifyIsKeepTrackErrorsSet(e, actionInfo, actionTimer);
                throw;
            }
        }

        public void Execute<TRequest>(
            Action<TRequest> action,
            TRequest request,
            string actionInfo) where TRequest : class
        {
            var actionTimer = DateTime.UtcNow;
            try
            {
                EnsureArg.IsNotNull(action, nameof(action));
                EnsureArg.IsNotNull(request, nameof(request));
                EnsureArg.IsNotNullOrEmpty(actionInfo, nameof(actionInfo));
                logger.Trace("{0}", actionInfo);

                action.Invoke(request);
                var after = DateTime.UtcNow;
                logger.Trace("{0} {1}", actionInfo, (after - actionTimer).TotalMilliseconds);
            }
            catch (Exception e)
            {
                LogErrorAndNotifyIsKeepTrackErrorsSet(e, actionInfo, actionTimer);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the date is older than the window. With 3600 seconds, an error two
        /// hours old gives true and one ten minutes old gives false.
        /// </summary>
        private bool IsDeadlineException(DateTime date)
        {
            return date < DateTime.UtcNow.AddSeconds(-timeoutToKeepErrorsInSeconds);
        }
    }
}
