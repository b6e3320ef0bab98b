using Org.BouncyCastle.OpenSsl;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Class <c>PasswordFinder</c> implemented IPasswordFinder in order to take advantage of BouncyCastle.
	/// </summary>
    public class PasswordFinder : IPasswordFinder
    {
        /// <summary>
        /// The password is held as a string for the finder's lifetime.
        /// </summary>
        private readonly string password;

        public PasswordFinder(string password)
        {
            this.password = password;
        }

        public char[] GetPassword()
        {
            // A fresh array is returned on each call, so callers may clear their copy without
            // affecting later calls. A null password throws here.
            return password.ToCharArray();
        }
    }
}
