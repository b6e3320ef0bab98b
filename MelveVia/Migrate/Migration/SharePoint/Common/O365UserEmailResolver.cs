/*
 * Works out the sender address and display name of a channel message. The message's user id is
 * looked up in a map of known users keyed by address, and the matching key is passed through the
 * configured domain replacement. GetFromEmail and GetDisplayName both hand user senders to
 * GetEmailFromUserId and fall back to the sending application's display name. When the message has
 * no usable sender, each keeps its own default: the configured admin export name or a fixed label.
 */
using static MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage;
using MelveVia.Migrate.Migration.Core;
using OneDriveSharePoint = MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

    public static class O365UserEmailResolver
    {
        public static string GetEmailFromUserId(string userId, IDictionary<string, OneDriveSharePoint.UserGroupDetailed> allUsers,
            Configuration configuration)
        {
            if (allUsers == null)
            {
                throw new ArgumentNullException("No users passed");
            }

            // Only entries with a non-empty Email are considered. Ids are compared ignoring case,
            // and the first match in enumeration order wins.
            var user = allUsers.FirstOrDefault(p => !string.IsNullOrEmpty(p.Value.Email) && p.Value.UniqueId.Equals(userId, StringComparison.OrdinalIgnoreCase));
            var returnString = string.Empty;

            // When nothing matches, FirstOrDefault yields a pair with a null Key, so the result
            // stays the empty string.
            if (!user.Equals(default(KeyValuePair<string, string>)) && !string.IsNullOrEmpty(user.Key))
            {
                returnString = user.Key;
            }

            // The replacement edits the string in place through ref, and it runs even when no user
            // was found.
            DomainReplacer.ReplaceDomainAddreses(ref returnString, DomainReplacementType.All, configuration);
            return returnString;
        }

        public static string GetFromEmail(Message message, IDictionary<string, OneDriveSharePoint.UserGroupDetailed> allUsers,
            Configuration configuration)
        {
            // This default is kept when From is missing or carries neither a user nor an
            // application.
            var returnString = configuration.ExchangeWsAdminNameExport;

            if (message.From != null && message.From.User != null)
            {
                returnString = GetEmailFromUserId(message.From.User.Id, allUsers, configuration);
            }
            else if (message.From != null && message.From.Application != null)
            {
                returnString = message.From.Application.DisplayName;
                // Application names get the same domain replacement as user addresses.
                DomainReplacer.ReplaceDomainAddreses(ref returnString, DomainReplacementType.All, configuration);
            }

            return returnString;
        }

        public static string GetDisplayName(Message message, IDictionary<string, OneDriveSharePoint.UserGroupDetailed> allUsers,
            Configuration configuration)
        {
            var returnString = "Import User";

            if (message.From != null)
            {
                if (message.From.User != null && !string.IsNullOrEmpty(message.From.User.DisplayName))
                {
                    // A display name starting with "Unknown" is swapped for the looked-up address,
                    // which is empty when the id matches no user.
                    if (message.From.User.DisplayName.StartsWith("Unknown"))
                    {
                        returnString = GetEmailFromUserId(message.From.User.Id, allUsers, configuration);                       
                    }
                    else
                    {
                        returnString = message.From.User.DisplayName;
                    }
                }
                else if (message.From.Application != null)
                {
                    returnString = message.From.Application.DisplayName + " Application Type: " + message.From.Application.ApplicationIdentityType;
                }
            }

            return returnString;
        }
    }
