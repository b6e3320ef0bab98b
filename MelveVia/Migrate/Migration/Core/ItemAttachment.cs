/*
 * Carries one attachment: file name, Id, inline flag, MessageType, raw bytes in Content and a
 * FileUrl string. No field has an initializer, so Content and the strings start null, and Content
 * hands back the same array it was given, so changes to that array show through.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
	public class ItemAttachment
	{
		private string _fileName;
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		private bool _isInline;
		public bool IsInline
		{
			get { return _isInline; }
			set { _isInline = value; }
		}

		private byte[] _content;
		public byte[] Content
		{
			get { return _content; }
			set { _content = value; }
		}

		private string _id;
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		private MessageType _messageType;
		public MessageType MessageType
		{
			get { return _messageType; }
			set { _messageType = value; }
		}

		private string _fileUrl;
		public string FileUrl
		{
			get { return _fileUrl; }
			set { _fileUrl = value; }
		}
	}
}
