/*
 * Lists PST folder kinds with fixed integer values; four kinds have a paired Sub member.
 */
namespace MelveVia.Migrate.Migration.Pst
{
	public enum PstFolderType {
		PersonalMail = 0,
		PersonalMailSub = 1,
		InboxMail = 2,
		InboxMailSub = 3,
		SentItems = 4,
		SentItemsSub = 5,
		Root = 6,
		Unknown = 7,
		DeletedItems = 8,
		DeletedItemsSub = 9,
		Draft = 10,
		Junk = 11,
		Rss = 12
	}

}
