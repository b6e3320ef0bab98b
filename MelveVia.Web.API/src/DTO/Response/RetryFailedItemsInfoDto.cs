/*
 * Reports whether a migration can be retried, with a denial reason, and which users can be retried
 * with their parallel migration type.
 */
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.Domain.RetryFailedItems;

namespace MelveVia.Web.API.DTO.Response;

public class RetryFailedItemsInfoDto
{
    public RetryableMigration RetryableMigration { get; set; }
    /// <summary>
    /// Has no initializer, so it is null unless assigned.
    /// </summary>
    public List<RetryableUser> RetriableUsers { get; set; }
}

public class RetryableMigration
{
    public bool CanRetry { get; set; }

    /// <summary>
    /// Serializes the enum as its name rather than a number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public RetryFailedItemsGuard.MigrationRetryDenialReason DenialReason { get; set; }
}

public class RetryableUser
{
    public string UserId { get; set; } = string.Empty;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ParallelMigrationType ParallelMigrationType { get; set; }
}
