/*
 * Builds Polly policies for IMAP calls and the contexts passed with them.
 */
using System;
using System.Collections.Generic;
using Polly;
using Polly.Fallback;
using Polly.Retry;
using Polly.Wrap;
using NLog;

namespace MelveVia.Migrate.Migration.Imap.Policies
{
    public class ImapPolicyHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ImapPolicyHelper));

        /// <summary>
        /// Retries while the result is null, waiting retryAttempt times 100 ms, so 100, 200 and 300
        /// ms with the default of 3. The inner fallback turns any exception into default(T), null
        /// for reference types, which the outer retry then retries too. After the last retry that
        /// result, possibly null, is returned.
        /// </summary>
        public static ISyncPolicy<T> Retry<T>(int maxRetries = 3) where T : new()
        {
            RetryPolicy<T> retryPolicy = Policy
                .HandleResult<T>( _ => _ == null)
                .WaitAndRetry(sleepDurationProvider: retryAttempt => TimeSpan.FromMilliseconds(retryAttempt*100), retryCount: maxRetries, onRetry: (response, span, retryAttempt, context) =>
                {
                    _logger.Warn($"Retrying, attempt {retryAttempt} of {maxRetries}, for {context.OperationKey}");
                });
            FallbackPolicy<T> fallbackPolicy = Policy<T>.Handle<Exception>().Fallback(default(T));
            PolicyWrap<T> policyWrap = retryPolicy.Wrap(fallbackPolicy);
            return policyWrap.WithPolicyKey($@"RetryUpTo{maxRetries}TimesThenDefaultValue");
        }

        /// <summary>
        /// The context name becomes the Polly operation key, which the retry warning prints, and
        /// the type name is kept under "TypeName".
        /// </summary>
        internal static Context CreateContext(string typeName, string contextName)
        {
            var properties = new Dictionary<string, object>{{"TypeName", typeName}};
            return new Context(contextName, properties);
        }
    }

    
}
