namespace ObbeNo.Domain.MigrationReadiness.Validators;

/// <summary>
/// The groups of a readiness scan's tests (<c>MigrationReadinessTestEntry.ValidatorType</c>); each
/// member's title is its <c>LocalizationAttribute</c>. The scan that writes the tests is not in
/// the repository, so no group is known yet.
/// </summary>
public enum ValidatorType
{
}
