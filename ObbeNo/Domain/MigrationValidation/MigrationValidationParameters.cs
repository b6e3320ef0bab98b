namespace ObbeNo.Domain.MigrationValidation;

/// <summary>
/// What a migration start is validated for: the batch (configuration) and how it starts.
/// </summary>
public class MigrationValidationParameters
{
    public Guid ConfigurationId { get; set; }

    public MigrationMode MigrationMode { get; set; }
}

/// <summary>
/// What the schedule page's summary is validated for: the batch, started as a plain migration.
/// </summary>
public class ScheduleMigrationValidationParameters : MigrationValidationParameters
{
}
