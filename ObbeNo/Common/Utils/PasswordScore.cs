namespace ObbeNo.Common.Utils;

/// <summary>
/// How strong a password is, weakest first; the web API returns the number.
/// </summary>
public enum PasswordScore
{
    Blank = 0,
    VeryWeak = 1,
    Weak = 2,
    Medium = 3,
    Strong = 4,
    VeryStrong = 5
}
