namespace MelveVia.Migrate.Migration.Microsoft;

/// <summary>
/// One grantee of a shared calendar and its role, as the co-op calendar export serializes them
/// ({"Email": ..., "Role": ...}).
/// </summary>
public record EmailRolePair<TEmail, TRole>(TEmail Email, TRole Role);
