/*
 * Holds the mail scan output: overall email stats plus per-user statistics keyed by string, both
 * null until they are set.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan
{
    public class MailScanResults
    {
        private EmailStats _email;
        private IDictionary<string, UserEmailStatistics> _userEmails;

        #region Constructors

        public MailScanResults()
        {

        }

        #endregion Constructors

        #region Properties
        public EmailStats Email { get => _email; set => _email = value; }
        public IDictionary<string, UserEmailStatistics> UserEmails { get => _userEmails; set => _userEmails = value; }
        /// <summary>
        /// Returns 0 when Email has not been set.
        /// </summary>
        public long TotalErrors => Email?.TotalErrors ?? 0;

        #endregion Properties
    }
}
