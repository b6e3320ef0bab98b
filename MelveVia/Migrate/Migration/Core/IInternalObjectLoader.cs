namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Represents a loader for internal objects.
/// Internal objects are either calendar, contact, document, folder, group, note or permission.
/// </summary>
public interface IInternalObjectLoader
{
    /// <summary>
    /// Loads an internal object with a specified identifier and a type.
    /// </summary>
    /// <typeparam name="T">The type of the internal object. Must be a type of InternalBase.</typeparam>
    /// <param name="id">The internal object's identifier to load.</param>
    /// <param name="configuration">The current migration configuration</param>
    /// <param name="userId">The identifier of the user assigned to the internal object.</param>
    /// <returns>An internal object with the specified identifier and type.</returns>
    T Load<T>(string id, Configuration configuration, string userId) where T : InternalBase;
}
