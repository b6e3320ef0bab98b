using System.Text.Json;
using MelveVia.Grpc.Common.Models;

namespace ObbeNo.Domain.Models.Scheduling;

/// <summary>
/// The data of a stored schedule (MigrationSchedulings.Data): which batch to start, and the user
/// on whose behalf it starts. <see cref="ToString"/> gives the stored JSON.
/// </summary>
public abstract class ScheduleModelBase
{
    public Guid ConfigurationId { get; set; }

    public UserContext UserContext { get; set; }

    public override string ToString() => JsonSerializer.Serialize(this, GetType());
}
