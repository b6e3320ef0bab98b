/*
 * Runs caller actions under Polly wait-and-retry policies, one synchronous and one asynchronous,
 * both built once in the constructor from a retry configuration. Each Execute call passes a fresh
 * context dictionary holding the action info, the configuration, an optional error collector and a
 * log flag, and the policies' delay and on-retry callbacks read these back by key. Any exception
 * except NonRetryableException is retried up to RetryCount times, with a delay chosen by exception
 * type or by exponential backoff. When retries run out, or a non-retryable error occurs, the
 * exception is logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Migrate.Common.Exceptions;
using NLog;
using Polly;

namespace MelveVia.Migrate.Common
{
    public class RetryExecuterBase : IRetryExecuter
    {
        readonly IRetryExecuterConfiguration _config;

        private readonly ISyncPolicy _syncPolicy;
        private readonly IAsyncPolicy _asyncPolicy;

        private static readonly Logger logger = LogManager.GetLogger("RetryExecuterBase");

        /// <summary>
        /// using default retry config
        /// </summary>
        public RetryExecuterBase()
            : this(RetryExecuterManualConfiguration.Default())
        {
        }

        public RetryExecuterBase(IRetryExecuterConfiguration config)
        {
            // A null configuration falls back to the default of 20 retries, 250 ms base sleep and
            // 10000 ms cap.
            _config = config;

            if (_config == null)
            {
                _config = RetryExecuterManualConfiguration.Default();
            }                     

            // Polly makes at most RetryCount + 1 attempts. The synchronous on-retry callback only
            // records errors; it never writes a warning.
            _syncPolicy = Policy
                .Handle<Exception>(i => NotNonRetryableException(i))
                .WaitAndRetry(
                    _config.RetryCount, 
                    (retryCount, i, context) => RetryDelayProvider(retryCount, i, context), 
                    (i, s, t, x) => RetryLogSync(i, x));

            _asyncPolicy = Policy
                .Handle<Exception>(i => NotNonRetryableException(i))
                .WaitAndRetryAsync(
                    _config.RetryCount, 
                    (retryCount, i, context) => RetryDelayProvider(retryCount, i, context),
                    (i, s, t, x) => RetryLogAsync(i, s, t, x));
        }

        /// <summary>
        /// Matches NonRetryableException and its subclasses. The policies do not handle these, so
        /// they reach the catch blocks in Execute on the first throw.
        /// </summary>
        private static bool NotNonRetryableException(Exception i)
        {
            return !(i is NonRetryableException);
        }

        /// <summary>
        /// calculates delay for the requested retry count
        /// if exception is RetryAfterTimeException then:
        /// we know when to retry, so the Sleep time per attempt will be based on that logical time of the exception        
        /// </summary>
        private static TimeSpan RetryDelayProvider(int i, Exception s, Context t)
        {
            // This exception type is retried with no delay at all, before the configuration is
            // even read.
            if (s is ImmediateRetryIgnoreErrorException)
            {
                return TimeSpan.Zero;
            }

            // The configuration comes from the per-call context rather than the field, so every
            // context must carry the "config" key; each Execute method here supplies it.
            var config = (IRetryExecuterConfiguration)t["config"];

            if (s is RetryAfterTimeException rE)
            {
                /*
                 * RetryAfterTimeException is thrown when we know when to sleep
                 * so instead of the default backoff time we use this information
                 * 
                 * NOTE: if value is bigger than MaxSleep, it will use MaxSleep instead
                 */
                var milisecs = rE.RetryAfterTimeUtc.HasValue ? (rE.RetryAfterTimeUtc.Value - DateTime.UtcNow).TotalMilliseconds : rE.SleepTimeMs;

                // A retry time that is already past gives a negative span, which is clamped so the
                // retry happens at once.
                if (milisecs < 0)
                {
                    milisecs = 0;
                }

                // For example, SleepTimeMs 30000 with MaxSleep 10000 gives a 10 s wait.
                return TimeSpan.FromMilliseconds(Math.Min(milisecs, config.MaxSleep));
            }

            // Polly numbers attempts from 1. With the defaults, attempt 1 gives 250 * 1.3 = 325 ms
            // plus random jitter of 0–99 ms, and growth stops at MaxSleep.
            return TimeSpan.FromMilliseconds(RetryHelper.GetBackoffTime(i, config.SleepTime, config.MaxSleep));
        }

        /// <summary>
        /// The asynchronous on-retry callback records the error like the synchronous one, then may
        /// also write a warning.
        /// </summary>
        private static async Task RetryLogAsync(Exception i, TimeSpan s, int t, Context x)
        {
            RetryLogSync(i, x);

            //retries are only logged when logErrorOnly is explicitly false
            if (!x.ContainsKey("logErrorOnly"))
            {
                return;
            }

            var logErrorOnly = x["logErrorOnly"];

            // A non-bool value or true suppresses the warning, so only an explicit false logs each
            // retry.
            if (!(logErrorOnly is bool b) || b) //do not log error
            {
                return;
            }
            
            // The message holds the attempt number, the configuration object, the planned delay
            // and the exception.
            await Task.Run(()=>logger.Warn($"Retry {t} of {x["config"] as IRetryExecuterConfiguration}, Time {s}. Exception: {i}. With id: {i.GetHashCode()}"));
        }

        private static void RetryLogSync(Exception i, Context s)
        {
            // The stored value is null when the caller passed no collector; the type pattern fails
            // on null, so nothing is recorded.
            if (s.ContainsKey("retryData"))
            {
                if (s["retryData"] is RetryErrorsData retryData)
                {
                    object customExceptionValue = null;

                    // Only exceptions that implement ICustomExceptionValueProvider add an extra
                    // value; all others record just their type name.
                    if ((i as ICustomExceptionValueProvider) != null)
                    {
                        customExceptionValue = (i as ICustomExceptionValueProvider).GetCustomExceptionValue();
                    }

                    retryData.Errors?.Add(new RetryErrorDetails(i.GetType().Name, customExceptionValue));
                }
            }
        }

        /// <summary>
        /// executes action with retry policy in a synchronous way
        /// </summary>
        public TResult Execute<TResult>(Func<TResult> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false)
        {
            try
            {
                // A new context is built on every call, so calls running at the same time never
                // share retry data or flags.
                return _syncPolicy.Execute(i => action(), new Dictionary<string, object>
                {
                    { "actionInfo", actionInfo },
                    { "config", _config},
                    { "retryData", retryResult},
                    {"logErrorOnly", logErrorOnly}
                });
            }
            catch (NonRetryableException ore)
            {
                logger.Warn(ore, "Non-retryable error executing action: {ActionInfo}", actionInfo);

                // When the non-retryable exception wraps another one, the caller gets the inner
                // exception; otherwise it gets the wrapper itself.
                ore.InnerException?.Rethrow();
                ore.Rethrow();
            }
            catch (Exception e)
            {
                // Reached after the final attempt fails and the policy lets the last exception
                // through.
                logger.Warn(e, "Exceeded retry count for action '{ActionInfo}'", actionInfo);

                if (retryResult != null)
                {
                    // Attaches the collected retry history to the exception, so callers can
                    // inspect it from the catch site.
                    e.Data.Add("RetryErrorsData", retryResult);
                }

                e.Rethrow();
            }

            // Reached only if the Rethrow calls return instead of throwing.
            return default(TResult);
        }

        /// <summary>
        /// executes action with retry policy in a synchronous way
        /// </summary>
        public void Execute(Action action, string actionInfo, bool collectRetryErrors = false, bool logErrorOnly = false)
        {
            // Wraps the void action in a function that returns true, so the generic path can be
            // reused. A collector created here is visible only through the exception's Data after
            // retries run out.
            Execute<bool>(() => { action(); return true; }, actionInfo, collectRetryErrors ? new RetryErrorsData() : null, logErrorOnly);
        }

        /// <summary>
        /// executes action with retry policy in an asynchronous way
        /// </summary>
        public async Task ExecuteAsync(Func<Task> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false)
        {
            try
            {
                // Uses the asynchronous policy, whose on-retry callback can also write per-retry
                // warnings.
                await _asyncPolicy.ExecuteAsync(async i => await action(), new Dictionary<string, object>
                {
                    { "actionInfo", actionInfo },
                    { "config", _config},
                    { "retryData", retryResult},
                    {"logErrorOnly", logErrorOnly}
                });
            }
            catch (NonRetryableException ore)
            {
                // Handled the same way as in the synchronous path: the inner exception is
                // preferred over the wrapper.
                logger.Warn(ore, "Non-retryable error executing action: {ActionInfo}", actionInfo);

                ore.InnerException?.Rethrow();
                ore.Rethrow();
            }
            catch (Exception e)
            {
                logger.Warn(e, "Exceeded retry count for action '{ActionInfo}'", actionInfo);

                if (retryResult != null)
                {
                    e.Data.Add("RetryErrorsData", retryResult);
                }

                e.Rethrow();
            }
        }

        /// <summary>
        /// executes action with retry policy in an asynchronous way
        /// </summary>
        public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false)
        {
            try
            {
                // Same context and policy as the non-generic overload; the awaited result of a
                // successful attempt is returned.
                return await _asyncPolicy.ExecuteAsync(async i => await action(), new Dictionary<string, object>
                {
                    { "actionInfo", actionInfo },
                    { "config", _config},
                    { "retryData", retryResult},
                    {"logErrorOnly", logErrorOnly}
                });
            }
            catch (NonRetryableException ore)
            {
                logger.Warn(ore, "Non-retryable error executing action: {ActionInfo}", actionInfo);

                ore.InnerException?.Rethrow();
                ore.Rethrow();
            }
            catch (Exception e)
            {
                logger.Warn(e, "Exceeded retry count for action '{ActionInfo}'", actionInfo);

                if (retryResult != null)
                {
                    e.Data.Add("RetryErrorsData", retryResult);
                }

                e.Rethrow();
            }

            // Reached only if Rethrow returns without throwing.
            return default(TResult);
        }
    }
}
