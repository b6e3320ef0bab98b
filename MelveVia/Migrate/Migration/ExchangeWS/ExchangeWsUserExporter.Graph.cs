using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    /// <summary>The user list of a Microsoft 365 source, read from the directory through Graph.</summary>
    public partial class ExchangeWsUserExporter
    {
        /// <summary>
        /// One configuration per directory user with an address (mail, else the sign-in name),
        /// built as GetUserConfigurationsExchange2013Plus builds them. Room mailboxes found
        /// through Exchange are exported as calendars; when rooms cannot be read, everyone is a
        /// user.
        /// </summary>
        public List<UserConfiguration> GetUserConfigurationsGraphService()
        {
            List<string> rooms;
            try
            {
                rooms = GetRooms().Select(r => r.EmailAddress).Where(a => a != null).ToList();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Rooms not read, all directory users are exported as users: {0}", ex.Message);
                rooms = new List<string>();
            }

            var result = new List<UserConfiguration>();
            foreach (var user in GetGraphService().Users.GetAllUsers().SelectMany(page => page))
            {
                string export = !string.IsNullOrEmpty(user.Mail) ? user.Mail : user.UserPrincipalName;
                if (string.IsNullOrEmpty(export) || !export.Contains('@'))
                {
                    continue;
                }

                string import = export.Substring(0, export.IndexOf("@", StringComparison.Ordinal));
                bool isUser = !rooms.Any(r => r.Equals(export, StringComparison.OrdinalIgnoreCase));
                result.Add(new UserConfiguration
                {
                    ExportName = export,
                    ImportName = import,
                    GivenName = string.IsNullOrEmpty(user.GivenName) ? import : user.GivenName,
                    FamilyName = string.IsNullOrEmpty(user.Surname) ? import : user.Surname,
                    ObjectType = isUser ? UserType.General : UserType.ExchangeWSCalendar,
                    ExportObjectType = isUser ? UserType.General : UserType.ExchangeWSCalendar,
                    ProcessMail = true,
                    ProcessCalendar = true,
                    ProcessContacts = true,
                    ProcessDocuments = true,
                    ProcessUser = true,
                    Password = PasswordGenerator.Generate(10),
                    ObjectRef = export
                });
            }

            return result;
        }
    }
}
