/*
 * Static Generate hands every call to one shared SecurePasswordGenerator instance;
 * DefaultPasswordLength is never applied by Generate itself.
 */
namespace MelveVia.Migrate.Common
{
    public class PasswordGenerator
    {
        public const int DefaultPasswordLength = 10;

        public PasswordGenerator() { }

        private static readonly SecurePasswordGenerator _securePasswordGenerator = new SecurePasswordGenerator();
        public static string Generate(int len)
        {
            return _securePasswordGenerator.Generate(len);
        }
    }
}
