using System.Linq;

using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.Utils
{
    public static class RetryErrorsHelper
    {
        /// <summary>
        /// Do all retry errors have same calculated hash.
        /// </summary>
        /// <param name="ex">Exception containing retry errors.</param>
        /// <returns>Retry errors can be treated as the same error across messages.</returns>
        public static bool DoAllRetryErrorsHaveSameCalculatedHash(
                    System.Exception ex)
        {
            var alwaysRetryHash = false;

            // Returns false when the exception, its Data or the group entry is missing, so a null
            // exception means "not one shared error".
            if (ex != null &&
                ex.Data != null &&
                ex.Data[FailedMessagesGroup.GroupDataKey] != null)
            {
                // String values from error data
                var retryErrorsData =
                    ex.Data[FailedMessagesGroup.GroupDataKey]
                    as RetryErrorsData;

                // Filter out archive only calculated hash errors as always retry candidates
                var retryErrorsDetails = retryErrorsData?.Errors?
                    .Where(c => c.ExceptionName == typeof(HashedStreamException).Name)
                    .ToList();

                // The list must be non-empty and every error must be a HashedStreamException.
                // Three errors with one of another type give false.
                if (retryErrorsData?.Errors?.Count > 0 &&
                    retryErrorsDetails?.Count() == retryErrorsData?.Errors?.Count)
                {
                    // Only the first error's text is compared against. A null or blank value gives
                    // false, never a match on empties.
                    var firstErrorValue = retryErrorsDetails?.FirstOrDefault()
                                        ?.Value?.ToString();

                    if (!string.IsNullOrWhiteSpace(firstErrorValue))
                    {
                        // Rule of 1. The error group set is all the same key and value
                        alwaysRetryHash = retryErrorsDetails.All(c =>
                                                c.Value?.ToString() == firstErrorValue);
                    }
                }
            }

            // An exception with no RetryErrorsData, or with an empty Errors list, also ends here
            // as false.
            return alwaysRetryHash;
        }
    }
}
