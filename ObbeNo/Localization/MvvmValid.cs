namespace ObbeNo.Localization;

/// <summary>
/// Patterns the validators check values against.
/// </summary>
public static class MvvmValid
{
    /// <summary>
    /// The password rules Identity applies in the web API: at least 12 characters with a
    /// lower-case letter, an upper-case letter, a digit and a character that is neither.
    /// </summary>
    public const string ValidPasswordStrengthRegEx = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^a-zA-Z\d]).{12,}$";
}
