using System.Reflection;

namespace ObbeNo.Domain.Attributes;

/// <summary>
/// Works on the properties marked with <see cref="WriteOnlySecretAttribute"/>.
/// </summary>
public static class WriteOnlySecretHelper
{
    /// <summary>
    /// Empties every secret of the model that holds a value and returns the names of those
    /// secrets.
    /// </summary>
    public static IReadOnlyList<string> MaskSecrets(object model)
    {
        ArgumentNullException.ThrowIfNull(model);

        var setSecrets = new List<string>();
        foreach (var property in GetSecrets(model.GetType()))
        {
            if (property.GetValue(model) is string value && !string.IsNullOrEmpty(value))
            {
                property.SetValue(model, string.Empty);
                setSecrets.Add(property.Name);
            }
        }

        return setSecrets;
    }

    /// <summary>
    /// Turns the names of request model secrets into the names of the stored model's secrets;
    /// names that are no secret of the request model are left out. Names match ignoring case.
    /// </summary>
    public static IReadOnlyCollection<string> MapSecretNames(Type requestType, Type storedType, IReadOnlyCollection<string>? secretNames)
    {
        ArgumentNullException.ThrowIfNull(requestType);
        ArgumentNullException.ThrowIfNull(storedType);

        if (secretNames == null || secretNames.Count == 0)
        {
            return [];
        }

        var requestSecrets = GetSecrets(requestType)
            .Where(p => secretNames.Contains(p.Name, StringComparer.OrdinalIgnoreCase))
            .Select(p => p.Name)
            .ToList();

        return GetSecrets(storedType)
            .Where(p => requestSecrets.Contains(p.GetCustomAttribute<WriteOnlySecretAttribute>()!.Name ?? p.Name, StringComparer.OrdinalIgnoreCase))
            .Select(p => p.Name)
            .ToList();
    }

    /// <summary>
    /// Copies the stored value of each secret that the update leaves empty, unless the secret is
    /// one of <paramref name="resetSecrets"/> (stored model names), which stays empty.
    /// </summary>
    public static void KeepStoredSecrets<T>(T update, T stored, IReadOnlyCollection<string>? resetSecrets)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(update);
        ArgumentNullException.ThrowIfNull(stored);

        foreach (var property in GetSecrets(typeof(T)))
        {
            if (resetSecrets != null && resetSecrets.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
            {
                property.SetValue(update, string.Empty);
                continue;
            }

            if (string.IsNullOrWhiteSpace(property.GetValue(update) as string))
            {
                property.SetValue(update, property.GetValue(stored));
            }
        }
    }

    private static IEnumerable<PropertyInfo> GetSecrets(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetCustomAttribute<WriteOnlySecretAttribute>() != null);
    }
}
