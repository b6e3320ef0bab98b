using System;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    /// <summary>
    /// Any exception from primary, including cancellation, triggers the fallback.
    /// </summary>
    public static class ServiceWrapper
    {
        /// <summary>
        /// Tries to execute the primary function, and if it fails, executes the fallback function.
        /// </summary>
        /// <typeparam name="TResult">The return type of the function.</typeparam>
        /// <param name="primary">The primary function to execute.</param>
        /// <param name="fallback">The fallback function to execute if the primary fails.</param>
        /// <param name="onError">Optional action to perform when an error occurs.</param>
        /// <returns>The result from either the primary or fallback function.</returns>
        public static TResult TryWithFallback<TResult>(
            Func<TResult> primary,
            Func<TResult> fallback,
            Action<Exception> onError = null)
        {
            try
            {
                return primary();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
                // onError runs before fallback. An exception thrown by the fallback is not caught
                // and reaches the caller.
                return fallback();
            }
        }
    }
}
