/*
 * Classifies the entries of a Google Takeout zip archive by path prefix and strips those prefixes
 * from names. An entry counts as mail when it sits under Takeout/Mail and ends in .mbox, and as
 * drive when it sits under Takeout/Drive. GetFoldersFromZip turns drive entry names into a set of
 * every ancestor folder path. The IsWanted methods look only at the last path segment, via
 * CleanAllPaths, to decide whether an mbox file goes to mail, goes to drive, or is skipped. No
 * state is shared apart from the logger.
 */
using MelveVia.Migrate.Common;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.Takeout
{

	public static class GoogleTakeoutHelper
	{
		private static readonly Logger logger = LogManager.GetLogger("GoogleTakeoutHelper");

		public const string GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_DRIVE = "Takeout/Drive";
		public const string GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_DRIVE_REPLACE = "Takeout/Drive/";
		public const string GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_REPLACE = "Root/";
		public const string GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_MAIL = "Takeout/Mail";
		public const string GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_MAIL_REPLACE = "Takeout/Mail/";
		public const string GOOGLE_TAKEOUT_ZIP_EXTENSION = ".zip";
		public const string GOOGLE_TAKEOUT_FIRST_ZIP_FILE = "-001.zip";

		public const string GOOGLE_TAKEOUT_MAIL_EXTENSION = ".mbox";
		public const string GOOGLE_TAKEOUT_MANIFEST_FILE_NAME = "Takeout/archive_browser.html";

		/// <summary>
		/// A case-insensitive prefix on the last path segment that marks a quarantine mailbox; it
		/// is always paired with the .mbox suffix check.
		/// </summary>
		public const string GOOGLE_TAKEOUT_ADMIN_QUARANTINE_MBOX = "Admin Quarantine";


		/// <summary>
		/// Checks whether the Zip archive supplied is a drive, or a drive/mail combination
		/// </summary>
		/// <param name="zipFile"></param>
		public static bool ZipContainsMailFiles(ZipFile zipFile)
		{

			ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));

			var containsMailFiles = false;

			// The loop stops at the first mbox entry, so the archive is scanned only until one is
			// found; an archive with no entries returns false.
			foreach (ZipEntry entry in zipFile)
			{
				if (IsMboxEntry(entry))
				{
					containsMailFiles = true;
					break;
				}
			}

			return containsMailFiles;
		}

		public static bool IsMboxEntry(ZipEntry zipEntry)
		{
			ThrowIf.Argument.IsNull(zipEntry, nameof(zipEntry));

			// Both tests ignore case, so "takeout/mail/Inbox.MBOX" matches; the prefix has no
			// trailing slash, so any name beginning with "Takeout/Mail" qualifies.
			return zipEntry.Name.StartsWith(GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_MAIL, StringComparison.OrdinalIgnoreCase) &&
				zipEntry.Name.EndsWith(GoogleTakeoutHelper.GOOGLE_TAKEOUT_MAIL_EXTENSION, StringComparison.OrdinalIgnoreCase);
		}

		public static bool ZipContainsDriveFiles(ZipFile zipFile)
		{
			ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));

			var containsDriveFiles = false;

			foreach (ZipEntry entry in zipFile)
			{
				if (IsDriveEntry(entry))
				{
					containsDriveFiles = true;
					break;
				}
			}

			return containsDriveFiles;
		}

		public static bool IsDriveEntry(ZipEntry zipEntry)
		{
			ThrowIf.Argument.IsNull(zipEntry, nameof(zipEntry));
			// Without a trailing slash, the bare "Takeout/Drive" directory entry also counts as a
			// drive entry.
			return zipEntry.Name.StartsWith(GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_DRIVE, StringComparison.OrdinalIgnoreCase);
		}


		/// <summary>
		/// Takeout has a rather annoying hardcode for the "Drive" root. This method is intended to remove this.
		/// </summary>
		/// <param name="takeoutFilename"></param>
		/// <returns></returns>
		public static string CleanTakeoutDriveFilename(string takeoutFilename)
		{
			ThrowIf.Argument.IsNull(takeoutFilename, nameof(takeoutFilename));
			// Unlike IsDriveEntry, this test is case-sensitive and needs the trailing slash, so
			// "takeout/drive/a.txt" is returned unchanged.
			if (!takeoutFilename.StartsWith(GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_DRIVE_REPLACE))
				return takeoutFilename;

			// Replace removes every occurrence and not just the leading one:
			// "Takeout/Drive/x/Takeout/Drive/y" becomes "x/y".
			return takeoutFilename.Replace(
				GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_DRIVE_REPLACE, "");
		}

		/// <summary>
		/// Takeout has a rather annoying hardcode for the "Mail" root. This method is intended to remove this.
		/// </summary>
		/// <param name="takeoutFilename"></param>
		/// <returns></returns>
		public static string CleanTakeoutMailFilename(string takeoutFilename)
		{
			ThrowIf.Argument.IsNull(takeoutFilename, nameof(takeoutFilename));
			// This follows the same rules as the drive version: it is case-sensitive, needs the
			// trailing slash, and strips every occurrence.
			if (!takeoutFilename.StartsWith(GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_MAIL_REPLACE))
				return takeoutFilename;

			return takeoutFilename.Replace(
				GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_MAIL_REPLACE, "");
		}

		public static HashSet<string> GetFoldersFromZip(ZipFile zipFile)
		{
			ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
			var hash = new HashSet<string>();

			foreach (ZipEntry entry in zipFile)
			{
				if (!IsDriveEntry(entry))
					continue;

				// Entries that pass the case-insensitive IsDriveEntry test but lack the exact-case
				// "Takeout/Drive/" prefix add no folders, and neither does the bare
				// "Takeout/Drive" entry.
				if (entry.Name.StartsWith(GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_DRIVE_REPLACE))
				{
					// For example, "Takeout/Drive/Files/Sub/a.txt" becomes "Files/Sub/a.txt",
					// which adds "Files" and "Files/Sub" to the set.
					GetFolderParts(entry.Name.Replace(GOOGLE_TAKEOUT_ZIP_ROOTFOLDER_DRIVE_REPLACE, ""),
						hash);
				}
			}

			return hash;
		}

		private static void GetFolderParts(string path, HashSet<string> stringSet)
		{
			if (string.IsNullOrEmpty(path))
				return;

			// Text after the last slash is treated as a file name and dropped, so a directory
			// entry "Files/Sub/" yields "Files/Sub". A name with no slash, meaning a file at the
			// drive root, adds nothing.
			var lastIndex = path.LastIndexOf("/");
			if (lastIndex == -1)
				return;

			// remove trailing / -> Files/
			var fwp = path.Substring(0, lastIndex);
			// A path whose only slash is its first character leaves nothing here.
			if (string.IsNullOrEmpty(fwp))
				return;

			var paths = fwp.Split('/');
			if (paths.Length == 0)
				return;

			var sb = new System.Text.StringBuilder();
			// The loop builds cumulative prefixes: "A/B/C" adds "A", "A/B" and "A/B/C". The
			// HashSet collapses folders shared by many entries.
			foreach (var item in paths)
			{
				if (sb.Length <= 0)
				{
					sb.Append(item);
				}
				else
					sb.Append($"/{item}");

				stringSet.Add(sb.ToString());
			}
		}

		/// <summary>
		/// Only the segment after the last '/' is tested, so "Takeout/Mail/Admin Quarantine 2.mbox"
		/// matches while a quarantine name in a folder part does not.
		/// </summary>
		public static bool IsAdminQuarantineMBox(string itemName)
		{
			if (string.IsNullOrEmpty(itemName))
				return false;

			// The itemName is expected to have the super prefixes highlighting the absolute path of the
			// mailbox.  We need to strip this and just work with the actual file
			var fn = CleanAllPaths(itemName);

			// we only want to strip out mbox files
			if (fn.StartsWith(GoogleTakeoutHelper.GOOGLE_TAKEOUT_ADMIN_QUARANTINE_MBOX, StringComparison.InvariantCultureIgnoreCase) &&
			   fn.EndsWith(GoogleTakeoutHelper.GOOGLE_TAKEOUT_MAIL_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
				return true;

			return false;
		}

		/// <summary>
		/// A null item is rejected, and any name without the quarantine prefix is wanted. A
		/// quarantine-prefixed name is wanted when the flag is set or it is not an .mbox file, so
		/// only quarantine .mbox files with the flag off return false.
		/// </summary>
		public static bool IsWantedDriveFile(GoogleTakeoutUserBucketFilesManifestItem item, bool alwaysProcessQuarantineMbox)
		{
			if (item == null)
				return false;

			var fileName = CleanAllPaths(item.FileName);

			if (!fileName.StartsWith(GOOGLE_TAKEOUT_ADMIN_QUARANTINE_MBOX, StringComparison.InvariantCultureIgnoreCase))
				return true;
			
			logger.Trace("Quarantine mbox found, checking if this should be processed");
			if(alwaysProcessQuarantineMbox || 
				!fileName.EndsWith(GOOGLE_TAKEOUT_MAIL_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
			{
				logger.Trace("Quarantine mbox is set to be processed - this will transfer as a drive file");
				return true;
			}

			logger.Trace("Quarantine mbox is set as do not process - this file will be ignored.");
			return false;
		}

		/// <summary>
		/// With a null or empty list, every file goes to drive. Matching is by prefix on the last
		/// segment plus the .mbox suffix, so the list ["Inbox"] accepts both "Inbox.mbox" and
		/// "Inbox Archive.mbox".
		/// </summary>
		public static bool IsWantedMboxFile(string itemFileName, List<string> includedMailboxes)
		{
			var ret = false;
			if (includedMailboxes == null || includedMailboxes.Count == 0)
			{
				logger.Trace("File {mailboxname} is not included in the processing list - this will be processed as a file to drive", itemFileName);
				return false;
			}

			var fn = CleanAllPaths(itemFileName);

			foreach (var mailbox in includedMailboxes)
			{
				if (fn.StartsWith(mailbox, StringComparison.InvariantCultureIgnoreCase) &&
					fn.EndsWith(GoogleTakeoutHelper.GOOGLE_TAKEOUT_MAIL_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
				{
					ret = true;
					break;
				}
			}

			if (ret)
			{
				logger.Trace("File {mailboxname} is included in the wanted MBOX processing list - this will be processed as MAIL", itemFileName);
			}
			else
			{
				logger.Trace("File {mailboxname} is NOT included in the wanted MBOX processing list - this will be processed as FILE", itemFileName);
			}

			return ret;
		}

		/// <summary>
		/// Returns the text after the last delimiter: "a/b/c.mbox" gives "c.mbox" and "a/b/" gives
		/// "". A null or empty name, or one with no delimiter, is returned as is.
		/// </summary>
		public static string CleanAllPaths(string filename, char delimiter = '/')
		{
			if (string.IsNullOrEmpty(filename))
				return filename;


			var idx = filename.LastIndexOf(delimiter);
			if (idx == -1)
				return filename;

			return filename.Substring(idx + 1);
		}
	}
}
