namespace ObbeNo.Domain.VolumeSizeValidator;

/// <summary>
/// How much of a licence's volume cap the migrated documents use, as the schedule page shows it.
/// </summary>
public class VolumeCapProgressModel
{
    public bool Capped { get; set; }

    public bool IsOver { get; set; }

    /// <summary>
    /// Percent of the cap used, at most 100.
    /// </summary>
    public float UsedPercentage { get; set; }

    public string Message { get; set; } = string.Empty;
}
