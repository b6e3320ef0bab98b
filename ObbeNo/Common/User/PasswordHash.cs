using System.Security.Cryptography;

namespace ObbeNo.Common.User;

/// <summary>
/// Checks a password against a hash of the portal's older form, which Identity's hasher cannot
/// read: "iterations:salt:hash", the salt and the PBKDF2 (HMAC-SHA1) hash in Base64. A user whose
/// password still has such a hash is asked to choose a new one.
/// </summary>
public static class PasswordHash
{
    private const char Delimiter = ':';

    public static bool ValidatePassword(string password, string correctHash)
    {
        ArgumentNullException.ThrowIfNull(password);
        ArgumentNullException.ThrowIfNull(correctHash);

        var parts = correctHash.Split(Delimiter);
        if (parts.Length != 3)
        {
            throw new FormatException("The password hash does not have three parts.");
        }

        var iterations = int.Parse(parts[0]);
        var salt = Convert.FromBase64String(parts[1]);
        var hash = Convert.FromBase64String(parts[2]);
        var testHash = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA1, hash.Length);
        return CryptographicOperations.FixedTimeEquals(hash, testHash);
    }
}
