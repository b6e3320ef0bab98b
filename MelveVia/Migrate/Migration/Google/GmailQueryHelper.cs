/*
 * Turns the migration configuration into one or more Gmail search query strings. An explicitly
 * configured filter is returned alone. Otherwise GetQueries builds include and exclude label lists
 * from the processing mode and the MigrationFolders setting, prefixes a date range from
 * BuildDateConstraint, and joins everything into a single query. With more than 400 include
 * labels, or more than 400 exclude labels and no includes, the chunk builders split the labels
 * across several queries, and the out flag tells the caller when the result is exclude-only
 * chunks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Google
{
	public static class GmailQueryHelper
	{
		private static readonly Logger Logger = NLog.LogManager.GetLogger("GmailQueryHelper");

		/// <summary>
		/// isExcludedFoldersChunk is true only on the exclude-only chunking path; every other
		/// return leaves it false.
		/// </summary>
		public static List<string> GetQueries(Configuration configuration, MailProcessingMode mode, out bool isExcludedFoldersChunk)
		{
			isExcludedFoldersChunk = false;
			if (!string.IsNullOrEmpty(configuration.GoogleExportGmailApiFilter))
			{
				Logger.Debug("Using explicit configured Gmail filter: {ConfigurationGoogleExportGmailApiFilter}", configuration.GoogleExportGmailApiFilter);
				return new List<string>{ configuration.GoogleExportGmailApiFilter };
			}
			List<string> includeLabels = new List<string>();
			List<string> excludeLabels = new List<string>
			{
				"SPAM"
			};
			// SPAM is excluded in every mode. Chat mode then includes only CHATS and ignores the
			// folder settings, while every other mode excludes CHATS.
			if (mode == MailProcessingMode.Chat)
			{
				includeLabels.Add("CHATS");
			}
			else
			{
				excludeLabels.Add("CHATS");
				switch (configuration.MigrationFolders)
				{
					case MigrationFolders.ExcludeSent:
						// Empty names are dropped and the rest become query tokens; this is the
						// only case that reads IncludedFolders.
						includeLabels.AddRange(configuration.IncludedFolders.Where(f => !string.IsNullOrEmpty(f)).Select(ConvertLabelToQueryToken));
						break;
					case MigrationFolders.InboxAndSentItems:
						excludeLabels.AddRange(new[] { "INBOX", "SENT" });
						break;
					case MigrationFolders.InboxAndSentItemsKeepTrash:
						excludeLabels.Add("SENT");
						break;
					case MigrationFolders.SentItems:
						excludeLabels.Add("INBOX");
						break;
					case MigrationFolders.InboxOnly:
						includeLabels.Add("INBOX");
						break;
					case MigrationFolders.SentItemsOnly:
						includeLabels.Add("SENT");
						break;
					case MigrationFolders.InboxAndSentItemsOnly:
						includeLabels.AddRange(new[] { "INBOX", "SENT" });
						break;
					case MigrationFolders.SentItemsKeepTrash:
						excludeLabels.Add("TRASH");
						break;
					case MigrationFolders.None:
						break;
				}
				// Configured excluded folders apply outside chat mode only.
				excludeLabels.AddRange(configuration.ExcludedFolders.Where(static s => !string.IsNullOrEmpty(s)).Select(ConvertLabelToQueryToken));
			}
			StringBuilder queryBuilder = BuildDateConstraint(configuration, mode);
			// Include chunking comes first; every include chunk also carries the full exclude
			// list.
			if (includeLabels.Count > 400)
			{
				Logger.Debug("Large number of include labels detected ({IncludeCount}). Will chunk include labels across multiple queries.", includeLabels.Count);
				var chunks = GenerateQueryChunks(queryBuilder.ToString(), includeLabels, excludeLabels);
				Logger.Debug("Generated {QueryCount} Gmail filter(s) due to include chunking", chunks.Count);
				return chunks;
			}
			// Exclude chunking happens only when there are no include labels; with 1 to 400
			// includes, any number of excludes goes into one query.
			if (!includeLabels.Any() && excludeLabels.Count > 400)
			{
				Logger.Debug("Large number of exclude labels detected ({ExcludeCount}). Will chunk exclude labels across multiple queries.", excludeLabels.Count);
				var chunks = GenerateExcludeOnlyQueryChunks(queryBuilder.ToString(), excludeLabels);
				Logger.Debug("Generated {QueryCount} Gmail filter(s) for exclude-only chunking", chunks.Count);
				isExcludedFoldersChunk = true;
				return chunks;
			}
			if (!includeLabels.Any())
			{
				// Gives the date range followed by terms such as "-in:SPAM -in:CHATS"; the include
				// branch below puts its ORed terms in parentheses before the exclusions.
				string excludeQuery = string.Join(" ", excludeLabels.Select(static item => $"-in:{item}"));
				if (!string.IsNullOrEmpty(excludeQuery))
				{
					queryBuilder.Append(excludeQuery);
				}
				string query = queryBuilder.ToString().Trim();
				Logger.Debug("Using Gmail filter: {Query}", query);
				return new List<string> { query };
			}
			else
			{
				string includeQuery = string.Join(" OR ", includeLabels.Select(static item => $"in:{item}"));
				string excludeQuery = string.Join(" ", excludeLabels.Select(static item => $"-in:{item}"));
				string query = $"{queryBuilder}({includeQuery}) {excludeQuery}".Trim();
				Logger.Debug("Using Gmail filter: {Query}", query);
				return new List<string> { query };
			}
		}

		/// <summary>
		/// Any mode other than None uses the chat date range, and None uses the email range. The
		/// invariant culture keeps the yyyy/MM/dd separators as slashes in every locale, and the
		/// trailing space lets label terms follow directly.
		/// </summary>
		private static StringBuilder BuildDateConstraint(Configuration configuration, MailProcessingMode mode)
		{
			var queryBuilder = new StringBuilder();
			if (mode != MailProcessingMode.None)
				queryBuilder.Append($"after:{configuration.ChatMessagesFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)} before:{configuration.ChatMessagesToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)} ");
			else
				queryBuilder.Append($"after:{configuration.EmailFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)} before:{configuration.EmailToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)} ");
			return queryBuilder;
		}

		/// <summary>
		/// Fills each chunk greedily while the whole query stays within 8000 characters and 400
		/// labels, then starts a new chunk with the label that did not fit. Each query excludes
		/// only its own slice; for example, 1000 short labels give chunks of 400, 400 and 200.
		/// </summary>
		private static List<string> GenerateExcludeOnlyQueryChunks(string baseQuery, List<string> excludeLabels)
		{
			const int maxLabels = 400;
			const int maxQueryLength = 8000; // Gmail API query length limit
			var queries = new List<string>();
			var currentExcludeChunk = new List<string>();
			foreach (var exclude in excludeLabels)
			{
				var xTestChunk = new List<string>(currentExcludeChunk) { exclude };
				var testExcludeQuery = string.Join(" ", xTestChunk.Select(static xItem => $"-in:{xItem}"));
				var testFullQuery = (baseQuery + testExcludeQuery).Trim();
				if (testFullQuery.Length <= maxQueryLength && xTestChunk.Count <= maxLabels)
				{
					currentExcludeChunk.Add(exclude);
				}
				else
				{
					// Current chunk is full and must be finalized before this item is added,
					// otherwise we'd produce an empty chunk when the first check fails.
					if (currentExcludeChunk.Any())
					{
						string excludeQuery = string.Join(" ", currentExcludeChunk.Select(static item => $"-in:{item}"));
						string query = (baseQuery + excludeQuery).Trim();
						queries.Add(query);
						Logger.Debug(
							"Created exclude-only query chunk {ChunkNumber} with {ExcludeCount} exclude labels (length: {QueryLength})",
							queries.Count,
							currentExcludeChunk.Count,
							query.Length);
						currentExcludeChunk = new List<string> { exclude };
					}
					else
					{
						// A label too long even for an empty chunk is still kept, giving a query
						// over the length limit rather than losing the label.
						currentExcludeChunk.Add(exclude);
					}
				}
			}
			// Add remaining labels as the final chunk
			if (currentExcludeChunk.Any())
			{
				string excludeQuery = string.Join(" ", currentExcludeChunk.Select(static item => $"-in:{item}"));
				string query = (baseQuery + excludeQuery).Trim();
				queries.Add(query);
				Logger.Debug(
					"Created final exclude-only query chunk {ChunkNumber} with {ExcludeCount} exclude labels (length: {QueryLength})",
					queries.Count,
					currentExcludeChunk.Count,
					query.Length);
			}
			return queries;
		}

		/// <summary>
		/// Returns true for None, InboxAndSentItems, SentItems and InboxAndSentItemsKeepTrash, each
		/// of which adds no include labels in GetQueries, and false for every other value.
		/// </summary>
		public static bool GetIncludeSpamTrashParameter(MigrationFolders migrationFolders)
		{
			switch (migrationFolders)
			{
				case MigrationFolders.None:
				case MigrationFolders.InboxAndSentItems:
				case MigrationFolders.SentItems:
				case MigrationFolders.InboxAndSentItemsKeepTrash:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Replaces spaces, slashes, ampersands, parentheses, double quotes, pipes and braces with
		/// hyphens and lowercases the result; for example, "Work/Q1 (Old)" becomes "work-q1--old-".
		/// A null label throws, so GetQueries filters out null and empty names first.
		/// </summary>
		public static string ConvertLabelToQueryToken(string label)
		{
			return label.Replace(' ', '-').Replace('/', '-').Replace('&', '-').Replace('(', '-').Replace(')', '-').Replace('"', '-').Replace('|', '-').Replace('{', '-').Replace('}', '-').ToLowerInvariant();
		}

		/// <summary>
		/// Splits the include labels into OR groups that each fit within 8000 characters and 400
		/// labels, and appends the complete exclude list to every query, so each chunk keeps every
		/// exclusion.
		/// </summary>
		private static List<string> GenerateQueryChunks(string baseQuery, List<string> includeLabels, List<string> excludeLabels)
		{
			const int maxLabels = 400;
			const int maxQueryLength = 8000; // Gmail API query length limit
			// Because the exclusion length is reserved up front, a long exclude list shrinks every
			// chunk; if it alone exceeds the limit, each include label ends up in its own query.
			string excludeTerms = string.Join(" ", excludeLabels.Select(static item => $"-in:{item}"));

			// Reserve space for exclusion terms (they are appended after the chunk clause)
			int exclusionOverhead = string.IsNullOrEmpty(excludeTerms)
				? 0
				: 1 + excludeTerms.Length; // leading space + exclude list
			var queries = new List<string>();
			var currentIncludeChunk = new List<string>();
			foreach (var include in includeLabels)
			{
				var testChunk = new List<string>(currentIncludeChunk) { include };
				var testIncludeQuery = string.Join(" OR ", testChunk.Select(static item => $"in:{item}"));

				// baseQuery already ends with a space, so this estimate is one character above the
				// assembled query's length, and accepted chunks keep that margin.
				var estimatedLength = baseQuery.Length + 1 + 1 + testIncludeQuery.Length + 1
					+ exclusionOverhead; // base + " " + "(" + includes + ")" + potential exclusions
				if (estimatedLength <= maxQueryLength && testChunk.Count <= maxLabels)
				{
					currentIncludeChunk.Add(include);
				}
				else
				{
					// Current chunk is full - only build/emit it if it actually has items.
					if (currentIncludeChunk.Any())
					{
						string includeQuery = string.Join(" OR ", currentIncludeChunk.Select(static item => $"in:{item}"));

						var fullQuery = $"{baseQuery}({includeQuery})";

						if (!string.IsNullOrEmpty(excludeTerms))
						{
							fullQuery += " " + excludeTerms;
						}
						queries.Add(fullQuery.Trim());
					}

					// Start a fresh chunk with the current include.
					currentIncludeChunk = new List<string> { include };
				}
			}

			// Add the remaining labels as final chunk
			if (currentIncludeChunk.Any())
			{
				string includeQuery = string.Join(" OR ", currentIncludeChunk.Select(static item => $"in:{item}"));

				var fullQuery = $"{baseQuery}({includeQuery})";

				if (!string.IsNullOrEmpty(excludeTerms))
				{
					fullQuery += " " + excludeTerms;
				}
				queries.Add(fullQuery.Trim());
			}
			return queries;
		}
	}
}
