/*
 * Configuration attribute type with no members beyond those of ConfigurationAttribute.
 */
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core;

public class FileSystemSettingAttribute : ConfigurationAttribute
{
}
