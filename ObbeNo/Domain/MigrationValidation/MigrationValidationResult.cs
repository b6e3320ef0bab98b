namespace ObbeNo.Domain.MigrationValidation;

/// <summary>
/// The outcome of a validation: success, or the first rule that failed with its figures in
/// <see cref="Data"/> (for example "CapScope" and "RemainingCapScope" for the volume cap).
/// </summary>
public class MigrationValidationResult
{
    public bool IsSuccess => ErrorCode == null;

    public MigrationValidationErrorCode? ErrorCode { get; init; }

    public Dictionary<string, object> Data { get; init; } = new();

    public static MigrationValidationResult Success { get; } = new();

    public static MigrationValidationResult Failure(MigrationValidationErrorCode errorCode, Dictionary<string, object>? data = null)
        => new() { ErrorCode = errorCode, Data = data ?? new Dictionary<string, object>() };
}

public static class MigrationValidationDataExtensions
{
    /// <summary>
    /// The value stored under the key, as the type it was stored with.
    /// </summary>
    public static T Get<T>(this IDictionary<string, object> data, string key) => (T)data[key];
}
