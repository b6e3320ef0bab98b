using System;
using System.Security.Cryptography;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Generates passwords from a cryptographic random source. A password of four characters or
    /// more holds at least one upper-case letter, one lower-case letter, one digit and one symbol.
    /// </summary>
    public class SecurePasswordGenerator
    {
        private const string Upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Lower = "abcdefghijkmnopqrstuvwxyz";
        private const string Digits = "23456789";
        private const string Symbols = "!@#$%^&*-_=+?";
        private static readonly string[] Groups = { Upper, Lower, Digits, Symbols };
        private const string All = Upper + Lower + Digits + Symbols;

        public string Generate(int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            char[] password = new char[length];
            for (int i = 0; i < length; i++)
            {
                // The first characters take one of each group, the rest come from all of them.
                string pool = i < Groups.Length ? Groups[i] : All;
                password[i] = pool[RandomNumberGenerator.GetInt32(pool.Length)];
            }

            // Shuffle so the group characters are not always at the front.
            for (int i = length - 1; i > 0; i--)
            {
                int j = RandomNumberGenerator.GetInt32(i + 1);
                (password[i], password[j]) = (password[j], password[i]);
            }

            return new string(password);
        }
    }
}
