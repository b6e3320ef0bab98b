/*
 * Builds an email address from a name and a domain, and returns the name unchanged when StringUtil
 * already judges it a valid address.
 */
namespace MelveVia.Migrate.Common
{
    using System;

    public static class AsUserEmailHelper
    {
        public static string ImportExportAsEmailAddress(string importExportName, string importExportDomain, bool isTeamSite = false)
        {
            if (string.IsNullOrWhiteSpace(importExportName))
            {
                throw new ArgumentNullException("importExportName");
            }
            else if (string.IsNullOrWhiteSpace(importExportDomain))
            {
                throw new ArgumentNullException("importExportDomain");
            }

            // When the name alone already passes the email check, the domain is not appended, so
            // the result never gets a second domain part.
            if (StringUtil.IsValidEmail(importExportName))
            {
                return importExportName;
            }

            string candidateEmailAddress = importExportName + "@" + importExportDomain;

            // For team sites a joined name@domain that fails validation is still returned;
            // otherwise the failure raises InvalidEmailException.
            if (!StringUtil.IsValidEmail(candidateEmailAddress) && !isTeamSite)
            {
                throw new InvalidEmailException(candidateEmailAddress + " is not a valid email");
            }

            return candidateEmailAddress;
        }
    }
}
