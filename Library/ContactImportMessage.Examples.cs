using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;

/// <summary>The two address choices GetEmailAddress makes from a name resolution.</summary>
internal sealed partial class ContactImportMessage
{
    /// <summary>
    /// The first resolution whose candidate addresses hold one with the contact type's preferred
    /// prefix gives the address; null when none does.
    /// </summary>
    private static string GetExampleEmailAddress(PrimaryContactType primaryContactType, string email, List<Resolution> resolutions)
    {
        foreach (var resolution in resolutions.Where(r => r.Contact != null))
        {
            var example = GetExampleEmailAddress(primaryContactType, PossibleExampleEmailAddresses(email, resolution).ToArray());
            if (!string.IsNullOrEmpty(example))
            {
                return example;
            }
        }

        return null;
    }

    /// <summary>
    /// The fallback: a resolved mailbox's SMTP address, then the first valid contact address with
    /// any "smtp:" prefix removed. A mailbox known only by its Exchange (EX) address is resolved
    /// once more against the directory for its SMTP address. Null when nothing valid is found.
    /// </summary>
    private static string GetExampleSMTPAddress(ExchangeService service, PrimaryContactType primaryContactType, string email, List<Resolution> resolutions)
    {
        foreach (var resolution in resolutions)
        {
            var mailbox = resolution.Mailbox;
            if (mailbox?.EmailAddress == null)
            {
                continue;
            }

            if (!"EX".Equals(mailbox.RoutingType, StringComparison.OrdinalIgnoreCase) && StringUtil.IsValidEmail(mailbox.EmailAddress))
            {
                Logger.Debug("URI (Exchange WS Export Found SMTP Address {0} for {1} as {2})", mailbox.EmailAddress, email, primaryContactType);
                return mailbox.EmailAddress;
            }

            if ("EX".Equals(mailbox.RoutingType, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var resolved = service.ResolveName(mailbox.EmailAddress, ResolveNamesSearchScope.ActiveDirectory, false, 0)
                        .Resolutions.Select(r => r.Mailbox?.EmailAddress)
                        .FirstOrDefault(a => a != null && StringUtil.IsValidEmail(a));
                    if (resolved != null)
                    {
                        return resolved;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("URI (Exchange WS Export SMTP resolution of {0} failed) {1}", mailbox.EmailAddress, ex.Message);
                }
            }
        }

        foreach (var contact in resolutions.Select(r => r.Contact).Where(c => c != null))
        {
            foreach (var address in new[] { contact.Email1Address, contact.Email2Address, contact.Email3Address })
            {
                var candidate = address != null && address.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase) ? address.Substring(5) : address;
                if (!string.IsNullOrEmpty(candidate) && StringUtil.IsValidEmail(candidate))
                {
                    return candidate;
                }
            }
        }

        return null;
    }
}
