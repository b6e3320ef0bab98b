namespace MelveVia.Web.API.DTO.Response;

/// <summary>
///     Represents the UserDomainStatistics object.
/// </summary>
public class UserDomainStatisticsDto
{
    /// <summary>
    ///     Gets or sets the UserId.
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the Size.
    /// </summary>
    public long Size { get; set; } = 0;

    /// <summary>
    ///     Gets or sets the Count.
    /// </summary>
    public long Count { get; set; } = 0;

    /// <summary>
    ///     Gets or sets the DurationInMilliseconds.
    /// </summary>
    public long DurationInMilliseconds { get; set; } = 0;

    /// <summary>
    ///     Gets or sets the SizeInBytes.
    /// </summary>
    public long SizeInBytes { get; set; } = 0;
}
