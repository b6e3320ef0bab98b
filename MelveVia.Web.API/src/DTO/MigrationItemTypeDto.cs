/*
 * Pairs a UserType with a display name that the constructor reads from the enum member's
 * DescriptionAttribute, falling back to the member's name when there is none. GetEnumDescription
 * is public and static, so other code can reuse the lookup without an instance.
 */
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO
{
    public class MigrationItemTypeDto
    {
        private Migrate.Migration.Core.UserType type;
        private string name;

        public MigrationItemTypeDto(UserType userType)
        {
            // Name is computed once here; setting Type afterwards does not refresh it, so the two
            // can drift apart.
            Name = GetName(userType);
            Type = userType;
        }

        public UserType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        private string GetName(Migrate.Migration.Core.UserType userType)
        {
            return GetEnumDescription(userType);
        }

        public static string GetEnumDescription(Migrate.Migration.Core.UserType value)
        {
            // GetField finds only named members. For a value such as (UserType)999, ToString()
            // gives the digits, fi is null and the next line throws, so callers pass defined
            // members.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (attributes != null && attributes.Any())
            {
                return attributes.First().Description;
            }
            else
            {
                return value.ToString();
            }
        }
    }

}
