/*
 * Extension method that joins a Drive file's title, description, modified time, parent ids and,
 * optionally, the version setting into one string, then returns StringUtil.SHA1 of it.
 */
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Drive.v2.Data;

internal static class DriveFileHasher
{
	public static string ComputeContentHash(this Google.Apis.Drive.v2.Data.File file, Configuration configuration)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(file.Title);
		stringBuilder.Append(file.Description);
		// A missing date adds 0, and using UTC ticks keeps the time offset from changing the
		// value.
		stringBuilder.Append(file.ModifiedDateDateTimeOffset.HasValue ? file.ModifiedDateDateTimeOffset.Value.UtcDateTime.Ticks : 0L);
		// Sorting makes parent order irrelevant. Null ids are dropped, and root parents become
		// ROOT.
		stringBuilder.Append((file.Parents == null) ? "" : string.Concat(file.Parents.Where((ParentReference pr) => pr.Id != null).Select(delegate (ParentReference pr)
		{
			if (!pr.IsRoot.HasValue || !pr.IsRoot.Value)
			{
				return pr.Id;
			}
			return "root".ToUpper();
		}).OrderBy((string pr) => pr)));
		if (PlatformHelper.ShouldMigrateVersions(configuration))
		{
			stringBuilder.Append($"-{configuration.PreviousDocumentVersions}");
		}
		return StringUtil.SHA1(stringBuilder.ToString());
	}
}
