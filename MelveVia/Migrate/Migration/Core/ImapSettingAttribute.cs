/*
 * Empty subclass of ConfigurationAttribute that adds no members of its own.
 */
using System.Xml.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core
{
    public class ImapSettingAttribute : ConfigurationAttribute
    {
    }
}
