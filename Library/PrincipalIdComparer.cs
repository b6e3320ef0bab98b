/*
 * Treats two principals as equal when their Id strings match, and hashes by Id with 0 for a null
 * Id.
 */
using MelveVia.Migrate.Migration.Core;

internal sealed class PrincipalIdComparer : IEqualityComparer<ActiveDirectoryPrincipal>
{
    /// <inheritdoc />
    public bool Equals(ActiveDirectoryPrincipal? x, ActiveDirectoryPrincipal? y)
    {
        return x!.Id == y!.Id;
    }

    /// <inheritdoc />
    public int GetHashCode(ActiveDirectoryPrincipal obj)
    {
        return obj.Id?.GetHashCode() ?? 0;
    }
}
