namespace MelveVia.Migrate.Migration.Microsoft.Models
{
    /// <summary>
    /// Categories for classifying errors
    /// </summary>
    public enum ErrorCategory
    {
        /// <summary>
        /// Transient and RateLimit are the classes for failures that may succeed if tried again.
        /// </summary>
        Transient,
        Permanent,
        RateLimit,
        DeltaToken,
        Authentication,
        ResourceAccess,
        Unknown
    }
}
