namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core.Enums;
    using System;
    /// <summary>
    /// The email address util.
    /// </summary>
    public class GoogleAddressUtil
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleAddressUtil"/> class.
        /// </summary>
        public GoogleAddressUtil()
        {
        }

        /// <summary>
        /// The get gmail email.
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <param name="config">
        /// The config.
        /// </param>
        /// <param name="export">
        /// The export.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetEmail(string user, Configuration config, bool export)
        {
            // True maps to Export, false to Import.
            return GetEmail(user, config, export ? Direction.Export : Direction.Import);
        }

        /// <summary>
        /// The get email.
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <param name="config">
        /// The config.
        /// </param>
        /// <param name="direction">
        /// The direction.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException"> if no enum match
        /// </exception>
        public static string GetEmail(string user, Configuration config, Direction direction)
        {
            switch (direction)
            {
                case Direction.Import:
                    // Import addresses use the Gmail domain and export addresses the Google export
                    // domain from config.
                    return EmailAddressUtil.GetEmail(user, config.GMailDomain);
                case Direction.Export:
                    return EmailAddressUtil.GetEmail(user, config.GoogleExportDomain);
                default:
                    throw new ArgumentOutOfRangeException("direction");
            }
        }

        /// <summary>
        /// The get email.
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <param name="config">
        /// The config.
        /// </param>
        /// <param name="direction">
        /// The direction.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException"> if no enum match
        /// </exception>
        public static string GetEmail(UserConfiguration user, Configuration config, Direction direction)
        {
            switch (direction)
            {
                case Direction.Import:
                    // The user's import or export name is chosen to match the direction, then
                    // joined with that direction's domain.
                    return GetEmail(user.ImportName, config, direction);
                case Direction.Export:
                    return GetEmail(user.ExportName, config, direction);
                default:
                    throw new ArgumentOutOfRangeException("direction");
            }
        }

        /// <summary>
        /// REPLACES (@) WITH ([at])
        /// </summary>
        /// <param name="email">The email.</param>
        /// <returns>The encoded email address</returns>
        public static string EncodeAtSymbol(string email)
        {
            // Every @ is replaced, not just the first; a null email throws.
            return email.Replace("@", "[at]");
        }

        /// <summary>
        /// Tests the string to see if it contains a valid email and an email test domain,
        /// if it is indeed an email test domain, the domain will be removed
        /// </summary>
        /// <param name="user">
        /// The user.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool TryStripTestDomain(ref string user)
        {
            if (!StringUtil.IsValidEmail(user))
            {
                return false;
            }

            // Only an address ending in this suffix is changed; user is left as is when false is
            // returned.
            if (StringUtil.TryReplaceEndString(ref user, "-cb-export.com", string.Empty, false))
            {
                return true;
            }

            return false;
        }
    }
}
