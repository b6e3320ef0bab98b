/*
 * Holds the three delegate kind strings that MailDelegateHelper matches against and embeds in item
 * ids.
 */
namespace MelveVia.Migrate.Migration.Core
{
	public class MailDelegateType
	{
		public const string SendAs = "SendAs";
		public const string SendOnBehalf = "SendOnBehalf";
		public const string FullAccess = "FullAccess";
	}
}
