/*
 * Turns a permission script's text output into InternalMailDelegateSettings, then copies the
 * matching export and import item results from per-user storage to central storage.
 * ParseScriptResult reads pairs of lines: a "Domain/Company" line with a delegate kind after its
 * colon, followed by a line whose text after the colon names the delegate. BuildItemId joins the
 * kind and the delegate into the key that SaveItemResultsToSqlServer loads and saves. Parsing and
 * saving therefore both rely on the same kind strings from MailDelegateType.
 */
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.Core
{
	public class MailDelegateHelper
	{
		public MailDelegateHelper()
		{
		}

		/// <summary>
		/// Parses the results from executing Get-MailboxPermission command
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="userId">userId of target content user</param>
		/// <param name="email">email address of source email address</param>
		/// <param name="scriptResult">the result</param>
		/// <returns></returns>
		public static InternalMailDelegateSettings ParseScriptResult(Configuration configuration, string userId, string email, string scriptResult)
		{
			// An empty email or scriptResult throws here; configuration and userId are passed on
			// without being checked.
			ThrowIf.Argument.IsEmpty(email, nameof(email));
			ThrowIf.Argument.IsEmpty(scriptResult, nameof(scriptResult));

			var settings = new InternalMailDelegateSettings(configuration, userId);
			settings.MailboxIdentity = email;

			// Only Environment.NewLine splits lines, and blank lines are dropped, so the delegate
			// line is the next non-empty line.
			var lines = scriptResult.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

			var keys = new List<string>
            {
                MailDelegateType.SendAs,
                MailDelegateType.SendOnBehalf,
                MailDelegateType.FullAccess
            };

			for (var i = 0; i < lines.Count; i++)
			{
				if (lines[i].Contains("Domain/Company"))
				{
					var keyLine = lines[i];
					// With no colon, IndexOf returns -1 and Substring(0) keeps the whole line; for
					// "Domain/Company : SendAs" the key becomes "SendAs".
					var keyColNum = keyLine.IndexOf(":");
					var key = keyLine.Substring(keyColNum + 1).Trim();

					// The membership test ignores case, but the branches below compare with ==, so
					// a key like "sendas" passes here yet is added to no list. The bounds check
					// keeps a trailing key line from reading past the end.
					if (keys.Contains(key, StringComparer.OrdinalIgnoreCase) && (i + 1) < lines.Count)
					{
						// The following line is taken as the delegate whatever it contains, and
						// repeated entries are added again.
						var delegateUserLine = lines[i + 1];
						var delegateUserColNum = delegateUserLine.IndexOf(":");
						var delegateUser = delegateUserLine.Substring(delegateUserColNum + 1).Trim();

						if (key == MailDelegateType.SendAs)
						{
							settings.SendAsDelegates.Add(delegateUser);
						}
						else if (key == MailDelegateType.SendOnBehalf)
						{
							settings.SendOnBehalfDelegates.Add(delegateUser);
						}
						else if (key == MailDelegateType.FullAccess)
						{
							settings.FullAccessDelegates.Add(delegateUser);
						}
					}

				}
			}

			return settings;
		}

		/// <summary>
		/// Builds an itemId for item result from the provided values. The returned id should be matched for 
		/// on export and import.
		/// </summary>
		/// <param name="delegateType">MailDelegateType [SendAs, SendOnBehalf, FullAccess]</param>
		/// <param name="item">value of delegate</param>
		/// <returns></returns>
		public static string BuildItemId(string delegateType, string item)
		{
			// For example, kind "SendAs" and item "x" give "Delegate_SendAs_x".
			return $"Delegate_{delegateType}_{item}";
		}

		/// <summary>
		/// For each delegate id, this loads the export and import records through the local
		/// select-only access and saves them through the access forced to central.
		/// </summary>
		public static void SaveItemResultsToSqlServer(Configuration configuration, string userId, InternalMailDelegateSettings delegates)
		{
			ItemResultExport export = new ItemResultExport(configuration, userId);
			var exportSelectDb = DbAccessFactory.Create(configuration, typeof(ItemResultExport), userId, selectOnly: true);
			// Two accesses are made for each type: the default one to read from and a forceCentral
			// one to write to.
			var exportSelectCentralDb = DbAccessFactory.Create(configuration, typeof(ItemResultExport), userId, selectOnly: true, forceCentral: true);

			ItemResultImport import = new ItemResultImport(configuration, userId);
			var importSelectDb = DbAccessFactory.Create(configuration, typeof(ItemResultImport), userId, selectOnly: true);
			var importSelectCentralDb = DbAccessFactory.Create(configuration, typeof(ItemResultImport), userId, selectOnly: true, forceCentral: true);

			// The same export and import objects are reused for every id, so each Load replaces
			// what the previous Save wrote out.
			void LoadAndSave(string itemId)
			{
				exportSelectDb.Load(export, itemId);
				exportSelectCentralDb.Save(export);

				importSelectDb.Load(import, itemId);
				importSelectCentralDb.Save(import);
			}

			// create item results from SendAs
			foreach (var value in delegates.SendAsDelegates)
			{
				// Ids are processed in a fixed order: SendAs, then SendOnBehalf, then FullAccess.
				var itemId = MailDelegateHelper.BuildItemId(MailDelegateType.SendAs, value);
				LoadAndSave(itemId);
			}

			// create item results from SendOnBehalf
			foreach (var value in delegates.SendOnBehalfDelegates)
			{
				var itemId = MailDelegateHelper.BuildItemId(MailDelegateType.SendOnBehalf, value);
				LoadAndSave(itemId);
			}


			// create item results from FullAccess
			foreach (var value in delegates.FullAccessDelegates)
			{
				var itemId = MailDelegateHelper.BuildItemId(MailDelegateType.FullAccess, value);
				LoadAndSave(itemId);
			}
		}
	}
}
