namespace ObbeNo.Domain.Identity;

/// <summary>
/// The Scalix and Oracle Communications connection controllers import this namespace and use
/// nothing in it; this type only makes the namespace exist.
/// </summary>
internal static class IdentityNamespace
{
}
