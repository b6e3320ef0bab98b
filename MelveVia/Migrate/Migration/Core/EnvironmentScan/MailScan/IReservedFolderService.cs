/*
 * Checks folder names against the reserved folder list and returns that list.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan
{
	public interface IReservedFolderService
	{
		bool IsReservedFolderName(string folderName);

		IList<string> GetReservedFolders();
	}
}
