using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Comment and reply fields without a default are left null until set; readers should not
	/// assume Replies exists.
	/// </summary>
	public class DocumentComment : DocumentCommentBase
	{
		public string? Anchor { get; set; }
		/// <summary>
		/// CommentId is not nullable but has no initialiser, so it stays null until it is assigned.
		/// </summary>
		public string CommentId { get; set; }
		public List<DocumentCommentReply> Replies { get; set; }
		public string? Status { get; set; }
		/// <summary>
		/// This object is used to store additional context needed to exactly locate the insertion of the comment.
		/// Its the serialization of one of many derived classes of the ContextData class, which is used to determine how to find the comment in the document. This allows comments to be imported even if the original anchor/label is not suitable for destination migration, and also allows comments to be imported even if the document is being migrated to a different platform (e.g. from Google Docs to Word), where anchors wouldn't be able to just link the comment up.
		/// </summary>
		public ContextData? Context { get; set; }
	}

	public class DocumentCommentBase
	{
		public DocumentCommentUser Author { get; set; }
		public DateTime CreatedDate { get; set; }
		public DateTime ModifiedDate { get; set; }
		public string Content { get; set; }
	}

	public class DocumentCommentReply : DocumentCommentBase
	{
		public string? ReplyId { get; set; }
		public string? Verb { get; set; }
	}

	public class DocumentCommentUser
	{
		/// <summary>
		/// Both values stay null unless a source fills them.
		/// </summary>
		public string DisplayName { get; set; }
		public string EmailAddress { get; set; }
	}
}
