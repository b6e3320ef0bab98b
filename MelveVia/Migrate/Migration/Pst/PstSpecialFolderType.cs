/*
 * Lists ten special PST folder kinds, numbered from zero without gaps.
 */
namespace MelveVia.Migrate.Migration.Pst
{
	public enum PstSpecialFolderType {
		Inbox = 0,
		Drafts = 1,
		Sent = 2,
		Deleted = 3,
		Junk = 4,
		Rss = 5,
		Calendar = 6,
		Contacts = 7,
		Tasks = 8,
		Notes = 9
	}

}
