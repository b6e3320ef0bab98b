namespace ObbeNo.Domain.Settings;

/// <summary>
/// Settings as they are stored.
/// </summary>
public class ServiceSettings<T>
    where T : SecondaryServiceSettings
{
    public ServiceSettings(T settings)
    {
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    public T Settings { get; }
}
