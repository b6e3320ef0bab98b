/*
 * Static holder with one shared logger and no other members.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint
{
	internal static class OneDriveListReaderCsvSchemaFile
	{
		#region Constructor

		internal static Logger Logger = LogManager.GetLogger("MelveVia.Migrate");

		#endregion

	}
}
