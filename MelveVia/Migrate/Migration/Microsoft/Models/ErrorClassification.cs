/*
 * Describes how a failed Graph call should be handled: its category, whether a retry is
 * worthwhile, an optional wait, the description and suggested action, and the HTTP status and
 * Graph error code behind it. Each static factory fixes the category and retry flag for one kind
 * of failure and supplies a default suggested action, so callers can pick a factory instead of
 * setting every constructor argument.
 */
using System;

namespace MelveVia.Migrate.Migration.Microsoft.Models;

/// <summary>
///     Classification of an error with recommended handling strategy
/// </summary>
public class ErrorClassification
{
    public ErrorClassification(
        ErrorCategory category,
        bool shouldRetry,
        string description,
        string suggestedAction = null,
        TimeSpan? retryDelay = null,
        int? httpStatusCode = null,
        string graphErrorCode = null)
    {
        Category = category;
        ShouldRetry = shouldRetry;
        Description = description;
        SuggestedAction = suggestedAction;
        RetryDelay = retryDelay;
        HttpStatusCode = httpStatusCode;
        GraphErrorCode = graphErrorCode;
    }

    public ErrorCategory Category { get; set; }
    public bool ShouldRetry { get; set; }
    public TimeSpan? RetryDelay { get; set; }
    public string Description { get; set; }
    public string SuggestedAction { get; set; }
    public int? HttpStatusCode { get; set; }
    public string GraphErrorCode { get; set; }

    /// <summary>
    /// Always marked retryable, but RetryDelay stays null unless a delay is passed in.
    /// </summary>
    public static ErrorClassification Transient(
        string description,
        TimeSpan? retryDelay = null,
        int? httpStatusCode = null,
        string graphErrorCode = null)
    {
        return new ErrorClassification(
            ErrorCategory.Transient,
            true,
            description,
            "This error is likely temporary. Internal retry will be attempted.",
            retryDelay,
            httpStatusCode,
            graphErrorCode);
    }

    /// <summary>
    /// Never retryable and never carries a delay. A null suggestedAction falls back to a generic
    /// no-retry text rather than staying null.
    /// </summary>
    public static ErrorClassification Permanent(
        string description,
        string suggestedAction = null,
        int? httpStatusCode = null,
        string graphErrorCode = null)
    {
        return new ErrorClassification(
            ErrorCategory.Permanent,
            false,
            description,
            suggestedAction ?? "This error cannot be resolved through retry.",
            null,
            httpStatusCode,
            graphErrorCode);
    }

    /// <summary>
    /// Unlike Transient, the delay is required here, so a rate-limit classification always carries
    /// a RetryDelay. Its description and action texts are fixed.
    /// </summary>
    public static ErrorClassification RateLimit(
        TimeSpan retryDelay,
        int? httpStatusCode = null,
        string graphErrorCode = null)
    {
        return new ErrorClassification(
            ErrorCategory.RateLimit,
            true,
            "Microsoft Graph rate limit exceeded.",
            "Service will automatically wait and retry after the recommended delay.",
            retryDelay,
            httpStatusCode,
            graphErrorCode);
    }

    /// <summary>
    /// Always records status 410 and code SyncStateNotFound, whatever the actual response was. The
    /// default action depends on shouldRetry: true says only the current message may be skipped,
    /// and false says the folder should switch to non-delta processing.
    /// </summary>
    public static ErrorClassification DeltaToken(
        string description,
        bool shouldRetry = true,
        string suggestedAction = null)
    {
        return new ErrorClassification(
            ErrorCategory.DeltaToken,
            shouldRetry,
            description,
            suggestedAction ??
            (shouldRetry
                ? "This message may be skipped but processing can continue with the next message."
                : "This is a permanent delta token error for this folder. Use non-delta processing for this folder to avoid repeated failures."),
            null,
            410, // HTTP 410 Gone is semantically associated with delta token expiration
            "SyncStateNotFound");
    }

    /// <summary>
    /// Authentication and ResourceAccess both refuse retry and carry no delay. They differ only in
    /// category and in their fixed suggested action.
    /// </summary>
    public static ErrorClassification Authentication(
        string description,
        int? httpStatusCode = null,
        string graphErrorCode = null)
    {
        return new ErrorClassification(
            ErrorCategory.Authentication,
            false,
            description,
            "Authentication credentials need to be updated before retrying.",
            null,
            httpStatusCode,
            graphErrorCode);
    }

    public static ErrorClassification ResourceAccess(
        string description,
        int? httpStatusCode = null,
        string graphErrorCode = null)
    {
        return new ErrorClassification(
            ErrorCategory.ResourceAccess,
            false,
            description,
            "Check permissions or verify the resource still exists.",
            null,
            httpStatusCode,
            graphErrorCode);
    }

    /// <summary>
    /// For example, Transient("Timeout", httpStatusCode: 503) renders as "Transient: Timeout
    /// (Retry: True, Status: 503, Code: )", because a null code interpolates as empty.
    /// </summary>
    public override string ToString()
    {
        return
            $"{Category}: {Description} (Retry: {ShouldRetry}, Status: {HttpStatusCode}, Code: {GraphErrorCode})";
    }
}
