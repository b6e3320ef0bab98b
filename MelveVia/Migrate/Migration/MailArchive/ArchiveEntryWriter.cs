using System;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EmailArchive;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.MailArchive
{
	/// <summary>
	/// The mail archive exporter of the engine, which reads mbox, eml and msg files, with the walk
	/// over an archive folder that the file archive export needs.
	/// </summary>
	public class ArchiveEntryWriter : MailArchiveExporter
	{
		public ArchiveEntryWriter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, IImportMonitor monitor)
			: base(configuration, userConfiguration, statistics, monitor)
		{
		}

		/// <summary>
		/// Processes every file under directory, in name order, then its sub-folders. A file's
		/// folder name is its folder's path relative to root; files directly in root take root's own
		/// name, as a single archive file takes its parent folder's name.
		/// </summary>
		public void ProcessDirectory(string directory, string root)
		{
			string relative = Path.GetRelativePath(root, directory);
			string folderName = relative == "." ? new DirectoryInfo(root).Name : relative;
			foreach (string file in Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal))
			{
				ProcessFile(file, folderName, false, false);
			}
			foreach (string subDirectory in Directory.GetDirectories(directory).OrderBy(d => d, StringComparer.Ordinal))
			{
				ProcessDirectory(subDirectory, root);
			}
		}
	}
}
