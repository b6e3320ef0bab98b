/*
 * Expands tilde-delimited placeholders in configured folder names and message labels into values
 * for one user migration. Each public method picks one configuration string and passes it through
 * the private Replace, which substitutes the export and import names, their full addresses, the
 * given and family names and both domains. Message labels are first split on semicolons and then
 * expanded one by one. Replace returns an empty string when the configuration is missing or the
 * text is null or white space, so callers get an empty value rather than null.
 */
using NLog;
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
	public static class MessageLabelHelper
	{
		private static readonly Logger _logger = LogManager.GetLogger(nameof(MessageLabelHelper));

		/// <summary>
		/// Gets the replaced value for TopLevelFolder from configuration.
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="user">user config</param>
		/// <returns>replaced value string</returns>
		public static string GetReplacedTopLevelFolder(Configuration configuration, UserConfiguration user)
		{
			_logger.Trace($"Entered {nameof(GetReplacedTopLevelFolder)}");
			var replaced = Replace(configuration, user, configuration.SharePointTopLevelFolder);
			// For Office 365 imports every slash in the expanded name becomes an underscore, so
			// "Archive/~ImportName~" with import name "user1" yields "Archive_user1".
			if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
			{
				replaced = replaced.Replace('/', '_');
			}
			return replaced;
		}

		/// <summary>
		/// Gets the replaced value for OrphanFolder from configuration.
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="user">user config</param>
		/// <returns>replaced value string</returns>
		public static string GetReplacedOrphanFolder(Configuration configuration, UserConfiguration user)
		{
			_logger.Trace($"Entered {nameof(GetReplacedOrphanFolder)}");
			return Replace(configuration, user, configuration.OrphanedItemsFolder);
		}

		/// <summary>
		/// Gets the replaced value for OversizedAttachmentsFolder from configuration.
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="user">user config</param>
		/// <returns>replaced value string</returns>
		public static string GetReplacedOversizedAttachmentsFolder(Configuration configuration, UserConfiguration user)
		{
			_logger.Trace($"Entered {nameof(GetReplacedOversizedAttachmentsFolder)}");
			return Replace(configuration, user, configuration.OversizedAttachmentsFolder);
		}

		/// <summary>
		/// Gets the replaced value for ArchiveFolderStructureName from configuration.
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="user">user config</param>
		/// <returns>replaced value string</returns>
		public static string GetReplacedArchiveFolderStructureName(Configuration configuration, UserConfiguration user)
		{
			_logger.Trace($"Entered {nameof(GetReplacedArchiveFolderStructureName)}");
			return Replace(configuration, user, configuration.ArchiveFolderStructureName);
		}

		public static IEnumerable<string> GetReplacedMessageLabels(Configuration configuration, UserConfiguration user)
		{
			_logger.Trace($"Entered {nameof(GetReplacedMessageLabels)}");
			if (configuration == null || string.IsNullOrWhiteSpace(configuration.MessageLabels))
			{
				_logger.Trace($"{nameof(configuration)} or {nameof(configuration.MessageLabels)} was null or white space.");
				return new List<string>();
			}
			var splitter = new char[] { ';' };
			// Empty pieces are dropped, so "A;;B" gives two labels, but a white-space piece such
			// as the one in "A; ;B" is kept and expanded by Replace to an empty string.
			var labels = configuration.MessageLabels.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
			for (var i = 0; i < labels.Length; i++)
			{
				labels[i] = Replace(configuration, user, labels[i]);
			}
			return labels;
		}

		private static string Replace(Configuration configuration, UserConfiguration user, string text)
		{
			if (configuration == null)
			{
				_logger.Trace($"{nameof(configuration)} was null.");
				return string.Empty;
			}
			if (string.IsNullOrWhiteSpace(text))
			{
				_logger.Trace($"{nameof(text)} was null or white space.");
				return string.Empty;
			}
			var exportUser = StringUtil.IsValidEmail(user.ExportName) ? user.ExportName : $"{user.ExportName}@{configuration.ExportDomain}";
			var importUser = StringUtil.IsValidEmail(user.ImportName) ? user.ImportName : $"{user.ImportName}@{configuration.ImportDomain}";
			// string.Replace is ordinal and case-sensitive, so only the exact tilde tokens match,
			// and a null user or domain value removes its token instead of replacing it.
			// ~ExportName~ and ~ImportName~ insert the bare names, while ~ExportUser~ and
			// ~ImportUser~ insert the full addresses built above.
			var replaced = text.Replace("~ExportName~", user.ExportName)
							.Replace("~ImportName~", user.ImportName)
							.Replace("~ExportUser~", exportUser)
							.Replace("~ImportUser~", importUser)
							.Replace("~GivenName~", user.GivenName)
							.Replace("~FamilyName~", user.FamilyName)
							.Replace("~ExportDomain~", configuration.ExportDomain)
							.Replace("~ImportDomain~", configuration.ImportDomain);
			_logger.Trace($"Replaced '{text}' and returning '{replaced}'.");
			return replaced;
		}
	}
}
