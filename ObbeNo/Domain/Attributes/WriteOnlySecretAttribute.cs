namespace ObbeNo.Domain.Attributes;

/// <summary>
/// Marks a secret that is written but never read back: answers show it empty, and a save that
/// leaves it empty keeps the stored value. On a stored model, <see cref="Name"/> gives the name the
/// secret has on the request models where it differs.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class WriteOnlySecretAttribute : Attribute
{
    public WriteOnlySecretAttribute()
    {
    }

    public WriteOnlySecretAttribute(string name)
    {
        Name = name;
    }

    public string? Name { get; }
}
