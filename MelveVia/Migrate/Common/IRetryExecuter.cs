using System;
using System.Threading.Tasks;


namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Defines methods which invoke actions on an excecution-retry concept using an interface for
    /// RetryExceute Configuration
    /// </summary>
    public interface IRetryExecuter
    {
        /// <summary>
        /// Attempts to execute a function and then retries execution depending on retry count configuration when 
        /// exception is thrown.
        /// </summary>
        /// <typeparam name="TResult">Data Type of return result.</typeparam>
        /// <param name="action">Function that requires retry execution until it actually succeeds.</param>
        /// <param name="actionInfo">Good to use an action descriptor like method name on where this method is called. Helpful to
        /// specify context.</param>
        /// <param name="retryResult">Collector of retry results if your program requires more details.</param>
        /// <param name="logErrorOnly">Setting this to false is good for debugging context.</param>
        /// <returns>Result of type defined.</returns>
        TResult Execute<TResult>(Func<TResult> action, string actionInfo, RetryErrorsData retryResult = null,
            bool logErrorOnly = false);

        /// <summary>
        /// Attempts to execute an action and then retries execution depending on retry count configuration when 
        /// exception is thrown.
        /// </summary>
        /// <param name="action">Action that requires retry execution until it actually succeeds.</param>
        /// <param name="actionInfo">Good to use an action descriptor like method name on where this method is called. Helpful to
        /// specify context.</param>
        /// <param name="logErrorOnly">Setting this to false is good for debugging context.</param>
        void Execute(Action action, string actionInfo, bool collectRetryErrors = false, bool logErrorOnly = false);

        /// <summary>
        /// Attempts to execute a function async and then retries execution depending on retry count configuration when 
        /// exception is thrown.
        /// </summary>
        /// <typeparam name="TResult">Data Type of return result.</typeparam>
        /// <param name="action">Function that requires retry execution until it actually succeeds.</param>
        /// <param name="actionInfo">Good to use an action descriptor like method name on where this method is called. Helpful to
        /// specify context.</param>
        /// <param name="retryResult">Collector of retry results if your program requires more details.</param>
        /// <param name="logErrorOnly">Setting this to false is good for debugging context.</param>
        /// <returns>Result of type defined.</returns>
        Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, string actionInfo,
            RetryErrorsData retryResult = null,
            bool logErrorOnly = false);

        /// <summary>
        /// Attempts to execute a task then retries execution depending on a configuration.
        /// </summary>
        /// <param name="action">Function that requires retry execution until it actually succeeds.</param>
        /// <param name="actionInfo">Good to use an action descriptor like method name on where this method is called. Helpful to
        /// specify context.</param>
        /// <param name="retryResult">Collector of retry results if your program requires more details.</param>
        /// <param name="logErrorOnly">Setting this to false is good for debugging context.</param>
        /// <returns>Execution task</returns>
        Task ExecuteAsync(Func<Task> action, string actionInfo, RetryErrorsData retryResult = null,
            bool logErrorOnly = false);
    }
}
