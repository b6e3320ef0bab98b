using System.Security.Cryptography;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Random keys drawn from a cryptographic source.
    /// </summary>
    public static class KeyGenerator
    {
        private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// A key of size letters and digits.
        /// </summary>
        public static string GetUniqueKey(int size)
        {
            return RandomNumberGenerator.GetString(Characters, size);
        }
    }
}
