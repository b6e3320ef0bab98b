namespace MelveVia.Migrate.Migration.Google.Coop;

using System;

/// <summary>
/// Outcome of resolving a Coop source user's email to a destination user email.
/// </summary>
public enum CoopResolutionStatus
{
    /// <summary>
    /// The source user has a Coop Profiling mapping to an in-scope destination user.
    /// </summary>
    Mapped,

    /// <summary>
    /// Coop Profiling responded but no destination user mapping exists (the source user is not selected).
    /// </summary>
    NoMapping,

    /// <summary>
    /// The state could not be determined (Coop unavailable or an error); must not be treated as no-mapping.
    /// </summary>
    Unavailable
}

/// <summary>
/// Result of resolving a source email to its Coop destination user.
/// </summary>
public readonly struct CoopDestinationUserResolution
{
    /// <summary>
    /// Email is null for every status except Mapped; only the factory methods below build this
    /// struct.
    /// </summary>
    private CoopDestinationUserResolution(CoopResolutionStatus status, string email)
    {
        Status = status;
        Email = email;
    }

    /// <summary>
    /// Resolution status.
    /// </summary>
    public CoopResolutionStatus Status { get; }

    /// <summary>
    /// Destination user email; only set when <see cref="Status"/> is <see cref="CoopResolutionStatus.Mapped"/>.
    /// </summary>
    public string Email { get; }

    /// <summary>
    /// Creates a mapped resolution carrying the destination user email.
    /// </summary>
    public static CoopDestinationUserResolution Mapped(string email) => new(CoopResolutionStatus.Mapped, email);

    /// <summary>
    /// Creates a no-mapping resolution (the source user has no Coop destination user mapping).
    /// </summary>
    public static CoopDestinationUserResolution NoMapping() => new(CoopResolutionStatus.NoMapping, null);

    /// <summary>
    /// Creates an unavailable resolution (Coop could not be reached or an error occurred).
    /// </summary>
    public static CoopDestinationUserResolution Unavailable() => new(CoopResolutionStatus.Unavailable, null);
}

/// <summary>
/// Pure attendee resolution logic shared by the Gmail and Calendar providers.
/// </summary>
public static class CoopAttendeeResolution
{
    /// <summary>
    /// Resolves the email address to use for an attendee on the destination side.
    /// <para>
    /// Returns <c>null</c> when the attendee must be skipped (no destination user mapping,
    /// or Coop is unavailable). Returns the migrated user's destination email when the
    /// attendee is the migrating user itself. Otherwise returns the Coop-mapped destination
    /// user email.
    /// </para>
    /// </summary>
    /// <param name="sourceEmail">Original (source) attendee email address.</param>
    /// <param name="migratingUserSourceEmail">Source email of the user being migrated.</param>
    /// <param name="migratingUserTargetEmail">Destination email of the user being migrated.</param>
    /// <param name="lookup">Resolver that maps a source email to its destination user email.</param>
    /// <returns>Destination email to use, or <c>null</c> if the attendee should be skipped.</returns>
    public static string ResolveDestinationEmail(string sourceEmail, string migratingUserSourceEmail,
        string migratingUserTargetEmail, Func<string, CoopDestinationUserResolution> lookup)
    {
        if (string.IsNullOrEmpty(sourceEmail))
        {
            return null;
        }

        // The migrating user maps to its own target email without a lookup, so it resolves even
        // when Coop is down or has no mapping for it. The match ignores case.
        if (!string.IsNullOrEmpty(migratingUserSourceEmail) &&
            sourceEmail.Equals(migratingUserSourceEmail, StringComparison.OrdinalIgnoreCase))
        {
            return migratingUserTargetEmail;
        }

        // With no lookup, every attendee other than the migrating user is skipped.
        if (lookup == null)
        {
            return null;
        }

        CoopDestinationUserResolution resolution = lookup(sourceEmail);
        // NoMapping and Unavailable both come back as null here, so callers that only need to know
        // whether to skip cannot tell the two apart.
        return resolution.Status == CoopResolutionStatus.Mapped ? resolution.Email : null;
    }
}
