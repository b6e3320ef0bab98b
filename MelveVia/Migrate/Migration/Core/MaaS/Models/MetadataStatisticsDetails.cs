/*
 * Holds one MetadataStatistic for each content kind (emails, email folders, documents, document
 * folders, chats, chat attachments, appointments, calendars, contacts, spaces, LinkParser), plus a
 * matter id and a size. It is a plain property bag with no logic of its own.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.Core.MaaS.Models
{
	/// <summary>
	/// Instances are filled field by field through the setters, and nothing links the statistics to
	/// one another.
	/// </summary>
	public class MetadataStatisticsDetails
	{
		private MetadataStatistic _emails;
		private MetadataStatistic _documents;
		private MetadataStatistic _documentFolders;
		private MetadataStatistic _chats;
		private MetadataStatistic _appointments;
		private MetadataStatistic _calendars;
		private MetadataStatistic _contacts;
		private MetadataStatistic _spaces;
		private MetadataStatistic _chatAttachments;
		private MetadataStatistic _linkParser;
		private string _matterId;
		private long _size;
		private MetadataStatistic _emailFolders;

		#region Constructors

		/// <summary>
		/// Every statistic and MatterId start null and Size starts at 0 until a caller assigns
		/// them.
		/// </summary>
		public MetadataStatisticsDetails()
		{
		}

		#endregion

		#region Object Properties

		/// <summary>
		/// Each property reads or writes its backing field directly, with no validation, so null
		/// may be stored.
		/// </summary>
		public MetadataStatistic Emails { get => _emails; set => _emails = value; }
		public MetadataStatistic Documents { get => _documents; set => _documents = value; }
		public MetadataStatistic DocumentFolders { get => _documentFolders; set => _documentFolders = value; }
		public MetadataStatistic Chats { get => _chats; set => _chats = value; }
		public MetadataStatistic Appointments { get => _appointments; set => _appointments = value; }
		public MetadataStatistic Calendars { get => _calendars; set => _calendars = value; }
		public MetadataStatistic Contacts { get => _contacts; set => _contacts = value; }
		public MetadataStatistic Spaces { get => _spaces; set => _spaces = value; }
		public MetadataStatistic ChatAttachments { get => _chatAttachments; set => _chatAttachments = value; }
		public MetadataStatistic LinkParser { get => _linkParser; set => _linkParser = value; }
		public string MatterId { get => _matterId; set => _matterId = value; }
		/// <summary>
		/// Size is a long, so values above int.MaxValue are kept without truncation.
		/// </summary>
		public long Size { get => _size; set => _size = value; }
		public MetadataStatistic EmailFolders { get => _emailFolders; set => _emailFolders = value; }

		#endregion
	}
}
