using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
	public static partial class MailFilter
	{
		#region Static Variables

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		#endregion

		/// <summary>
		/// Determines whether message date is within the specified range
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="message">The mail message.</param>
		/// <returns>true: is within the date range. false: otherwise.</returns>
		public static bool CheckMessageDateIsInRange(Configuration configuration, IInternalMailMessage message)
		{
			if (message.IsChat)
			{
				// An internal date equal to the epoch is treated as unset, so the header date is
				// used in its place.
				return CheckChatDateIsInRange(configuration, message.Id, message.Subject, message.InternalDate == DateTimeUtility.EpochTime ? message.EmailDate : message.InternalDate);
			}

			return CheckMailDateIsInRange(configuration, message.Id, message.Subject, message.InternalDate == DateTimeUtility.EpochTime ? message.EmailDate : message.InternalDate);
		}

		/// <summary>
		/// Determines if the mail is a chat mail
		/// </summary>
		/// <param name="configuration"></param>
		/// <param name="exportType"></param>
		/// <param name="mail">email</param>
		/// <param name="skipIsChatCheck">skips the Teams channel message check, so the return value is based on mail.IsChat only</param>
		/// <returns></returns>
		public static bool IsChatMail(Configuration configuration, UserType exportType, IInternalMailMessage mail, bool skipIsChatCheck = false)
		{
			// True for every chat message, and also for any message of a Teams export whose
			// channel messages go out as email, unless direct Teams migration is on or
			// skipIsChatCheck is set.
			if ((!skipIsChatCheck && exportType == UserType.MicrosoftTeam && (configuration.ExportChannelMessageType == ExportChatMessage.EmailDocument || configuration.ExportChannelMessageType == ExportChatMessage.Email) && !configuration.TeamsDirectMigration) || mail.IsChat)
			{
				logger.Trace("Skipping chat msg => id: {0} subj: {1}", mail.Id, mail.Subject);
				return true;
			}
			return false;
		}
	}
}
