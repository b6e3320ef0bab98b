namespace ObbeNo.Domain.UsersExport;

/// <summary>
/// What an imported item's password becomes.
/// </summary>
public enum ImportedPasswordOutcome
{
    /// <summary>The file's password is taken.</summary>
    Imported,
    /// <summary>The file has none; the stored item's password stays.</summary>
    Kept,
    /// <summary>The file has none and neither has a stored item: a user gets a generated one.</summary>
    Generated,
    /// <summary>No password.</summary>
    None
}
