/*
 * Holds one GroupWise directory entry that sorts by user name. It converts into a
 * UserConfiguration whose password and processing switches depend on whether the entry is a user,
 * a resource or a system object.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.GroupWise
{
    public class GroupWiseUser : IComparable
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string UserName { get; set; }
        public string ObjectRef { get; set; }
        public UserType ObjectType { get; set; }

        /// <summary>
        /// Compares user names with string.CompareTo. Any argument that is not a GroupWiseUser,
        /// null included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is GroupWiseUser)
            {
                return UserName.CompareTo(((GroupWiseUser)obj).UserName);
            }
            throw new ArgumentException("obj is not a GroupWiseUser object");
        }

        public static UserConfiguration ToUserConfiguration(Configuration configuration, GroupWiseUser user)
        {
            UserConfiguration userConfiguration = new UserConfiguration(configuration)
            {
                ObjectType = user.ObjectType,
                ExportObjectType = user.ObjectType,
                ImportName = user.UserName.Replace(" ", ""),
                ExportName = user.UserName,
                FamilyName = user.FamilyName,
                GivenName = user.GivenName,
                ObjectRef = user.ObjectRef
            };

            // Only plain users get a generated password, and every other type gets an empty one.
            if (userConfiguration.ObjectType.Equals(UserType.User))
            {
                userConfiguration.Password = PasswordGenerator.Generate(10);
            }
            else
            {
                userConfiguration.Password = string.Empty;
            }

            // Resources process calendar only and system objects are excluded entirely. Any other
            // type keeps the UserConfiguration defaults.
            if (userConfiguration.ObjectType.Equals(UserType.User))
            {
                userConfiguration.ProcessCalendar = true;
                userConfiguration.ProcessContacts = true;
                userConfiguration.ProcessMail = true;
            }
            else if (userConfiguration.ObjectType.Equals(UserType.Resource))
            {
                userConfiguration.ProcessCalendar = true;
                userConfiguration.ProcessContacts = false;
                userConfiguration.ProcessMail = false;
            }
            else if (userConfiguration.ObjectType.Equals(UserType.System))
            {
                userConfiguration.ProcessUser = false;
                userConfiguration.ProcessCalendar = false;
                userConfiguration.ProcessContacts = false;
                userConfiguration.ProcessMail = false;
            }
            
            return userConfiguration;
        }
    }
}
