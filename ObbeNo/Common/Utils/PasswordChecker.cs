using System.Text.RegularExpressions;

namespace ObbeNo.Common.Utils;

/// <summary>
/// Rates a password: one point for 8 characters, one more for 12, and one each for a digit, for
/// both lower and upper case, and for a character that is neither a letter nor a digit; an empty
/// password is blank, and anything under 4 characters very weak.
/// </summary>
public static class PasswordChecker
{
    public static PasswordScore CheckStrength(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            return PasswordScore.Blank;
        }

        if (password.Length < 4)
        {
            return PasswordScore.VeryWeak;
        }

        var score = 0;
        if (password.Length >= 8)
        {
            score++;
        }

        if (password.Length >= 12)
        {
            score++;
        }

        if (Regex.IsMatch(password, @"\d"))
        {
            score++;
        }

        if (Regex.IsMatch(password, "[a-z]") && Regex.IsMatch(password, "[A-Z]"))
        {
            score++;
        }

        if (Regex.IsMatch(password, @"[^a-zA-Z\d]"))
        {
            score++;
        }

        return (PasswordScore)Math.Clamp(score, (int)PasswordScore.VeryWeak, (int)PasswordScore.VeryStrong);
    }
}
