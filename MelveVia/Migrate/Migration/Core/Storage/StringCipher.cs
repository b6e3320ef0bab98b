using System.Globalization;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    /// <summary>
    /// Hidden-string stand-in for the cipher that the storage importers and exporters read their
    /// inline strings through; its key is not in the repository. It decodes nothing: Decipher
    /// returns the letter s followed by the decimal digits of a 32-bit FNV-1a hash of the cipher
    /// text, so one cipher text always gives the same valid name (a logger name, a status text).
    /// </summary>
    public static class StringCipher
    {
        public static string Decipher(string cipherText)
        {
            uint hash = 2166136261;
            foreach (char c in cipherText ?? string.Empty)
            {
                hash = unchecked((hash ^ c) * 16777619);
            }

            return "s" + hash.ToString(CultureInfo.InvariantCulture);
        }
    }
}
