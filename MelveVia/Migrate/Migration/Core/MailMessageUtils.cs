using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Mail message utility constructs.
	/// </summary>
	public class MailMessageUtils
	{
		#region RFC Constructs

		public const string HEADER_MESSAGEID = "Message-ID";
		public const string HEADER_DATE = "Date";
		public const string HEADER_SUBJECT = "Subject";
		public const string HEADER_TO = "To";
		public const string HEADER_CC = "Cc";
		public const string HEADER_BCC = "Bcc";
		public const string HEADER_FROM = "From";
		public const string HEADER_RECEIVED = "Received";

		public const string X_MOZILLA_STATUS_HEADER = "X-Mozilla-Status:";

		#endregion

		/// <summary>
		/// Returns a data stream
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="message">message</param>
		/// <param name="fileOperation">should file be deleted when stream is disposed</param>
		/// <returns></returns>
		public static Stream GetDataStream(Configuration configuration, IInternalMailMessage message, BackingFileOperation fileOperation = BackingFileOperation.None)
		{
			// Bytes held in memory win over any backing file.
			if (!message.Rfc822Message.IsNullOrEmpty())
			{
				return new MemoryStream(message.Rfc822Message);
			}

			var path = MailMessageUtils.GetTempFileName(configuration, message);

			// if StoreRandomValue is -1, backing file is not encrypted
			if (message.StoreRandomValue != -1)
			{
				var aes = ResettableCryptoStream.GetAes(message.StoreKeyBytes, message.StoreIVBytes);

				return new ResettableCryptoStream(path, aes,
					message.StoreRandomValue, fileOperation);
			}

			return AutoDeleteFileStream.OpenRead(path, fileOperation);
		}

		/// <summary>
		/// Deletes the cache file
		/// </summary>
		/// <param name="configuration"></param>
		/// <param name="message"></param>
		public static void CleanupTempFile(Configuration configuration, IInternalMailMessage message)
		{
			var path = MailMessageUtils.GetTempFileName(configuration, message);
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Returns the full path name plus filename for temp files.
		/// </summary>
		/// <param name="configuration"></param>
		/// <param name="message">message</param>
		public static string GetTempFileName(Configuration configuration, IInternalMailMessage message)
		{
			return GetTempFileName(configuration, message.Id);
		}

		/// <summary>
		/// The file name is the SHA1 of the id, so the same id always maps to the same path; a null
		/// or empty id gives null.
		/// </summary>
		public static string GetTempFileName(Configuration configuration, string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			return
				configuration.StorageContext.GetTempFolder(configuration.ApplicationName) +
				StringUtil.SHA1(id);
		}

		/// <summary>
		/// Uses a fresh GUID, so every call gives a new path.
		/// </summary>
		public static string GetTempFileName(Configuration configuration)
		{
			return
				configuration.StorageContext.GetTempFolder(configuration.ApplicationName) +
				StringUtil.SHA1(Guid.NewGuid().ToString());
		}

		/// <summary>
		/// Loads the message stream into memory
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="message">message</param>
		/// <param name="fileOperation">should temp file be deleted when stream is disposed</param>
		public static void EnsureRfc822Bytes(Configuration configuration, IInternalMailMessage message, BackingFileOperation fileOperation = BackingFileOperation.None)
		{
			if (!message.Rfc822Message.IsNullOrEmpty())
			{
				return;
			}

			using var stream = GetDataStream(configuration, message, fileOperation);

			// Sizes the buffer from the stream length, so the stream must report a length.
			var buffer = new byte[stream.Length];

			stream.FillBufferFromStream(buffer);

			// set only if it is successful
			message.Rfc822Message = buffer;
		}

		/// <summary>
		/// Serializes the message to disk and sets
		/// the Rfc822Message to an empty byte array.
		/// </summary>
		/// <param name="configuration">configuration</param>
		/// <param name="message">message</param>
		public static void SaveRfc822BytesAndUpdateMessage(Configuration configuration, IInternalMailMessage message)
		{
			var path = MailMessageUtils.GetTempFileName(configuration, message);

			// since we are deprovisioning, we already have a backing file
			if (configuration.IsDeprovisioningMode && File.Exists(path))
			{
				message.Rfc822Message = new byte[] { };
				return;
			}

			switch (configuration.MailStorage)
			{
				case IntermediateMailStorage.None:
					LoadMessageIntoMemory(message);
					break;
				case IntermediateMailStorage.BackingFile:
					LoadMessageIntoMemory(message);

					// A new key and IV are made for each message and kept on the message, since
					// GetDataStream needs them to decrypt the file later.
					var aes = ResettableCryptoStream.GetAes();

					message.StoreKeyBytes = aes.Key;
					message.StoreIVBytes = aes.IV;
					// Stays within 0 to 4095, so it can never be -1, the value that marks an
					// unencrypted file.
					message.StoreRandomValue = SafeRandom.Next(0, 4096);

					using (var stream = new ResettableCryptoStream(path, aes,
						message.StoreRandomValue, BackingFileOperation.Delete))
					{
						stream.Write(message.Rfc822Message, 0, message.Rfc822Message.Length);
					}

					// Cleared only after the using block has disposed the stream, so the file is
					// fully written before the in-memory copy goes.
					message.Rfc822Message = new byte[] { };

					break;
				case IntermediateMailStorage.Eml:
					LoadMessageIntoMemory(message);
					message.SaveEml(path);
					message.Rfc822Message = new byte[] { };
					break;
				// Storage None, and any other value, keeps the message bytes in memory.
				default:
					break;
			}
		}

		private static void LoadMessageIntoMemory(IInternalMailMessage message)
		{
			if (message.Rfc822Message.IsNullOrEmpty())
			{
				message.Rfc822Message = message.GetMimeBinary();
			}
		}

		#region Deprovisioning Header Fields
		/// <summary>
		/// Sets the Headers from HeaderCollection to companion properties in the message object.
		/// </summary>
		/// <param name="headers">Header Collection.</param>
		/// <param name="messageId">Message Id, this will be set to InternalMessageId property of the message object.</param>
		/// <param name="email">email being evaluated.</param>
		/// <param name="messageSize">message size in bytes.</param>
		/// <param name="hasAttachments">has attachments.</param>
		public static void SetDeprovisioningHeaders(Dictionary<string, List<string>> headers, string messageId, IInternalMailMessage email, long messageSize, bool hasAttachments)
		{
			email.InternalMessageId = messageId;

			email.Subject = GetHeaderValue(headers, HEADER_SUBJECT);
			email.InternalSubject = email.Subject;

			email.AddHeaderField(HEADER_MESSAGEID, GetHeaderValue(headers, HEADER_MESSAGEID));

			email.AddMultipleTo(GetHeaderValue(headers, HEADER_TO));
			email.InternalToAddresses = email.GetUniqueRecipients(RecipientType.To);

			email.AddMultipleCC(GetHeaderValue(headers, HEADER_CC));
			email.InternalCcAddresses = email.GetUniqueRecipients(RecipientType.Cc);

			email.AddMultipleBcc(GetHeaderValue(headers, HEADER_BCC));
			email.InternalBccAddresses = email.GetUniqueRecipients(RecipientType.Bcc);

			email.From = GetHeaderValue(headers, HEADER_FROM);
			email.InternalFromAddress = email.FromAddress;

			// The cast to int cuts off sizes above int.MaxValue.
			email.MessageSize = (int)messageSize;

			email.InternalHasAttachment = hasAttachments;
		}

		/// <summary>
		/// Gets the specific header value from the collection of collected metadata headers
		/// </summary>
		/// <param name="headerCollection"></param>
		/// <param name="header"></param>
		/// <returns></returns>
		public static string GetHeaderValue(Dictionary<string, List<string>> headerCollection, string header)
		{
			// Keys are matched exactly as given; only the first value of a repeated header is
			// used, and a missing header gives an empty string.
			if (headerCollection.ContainsKey(header) && headerCollection[header].Count > 0)
			{
				return headerCollection[header][0];
			}
			return string.Empty;
		}
		#endregion

		/// <summary>
		/// Generator to Read lines in chunks, rather than read all of the data at once. using TextReader.ReadLine API
		/// </summary>
		/// <param name="stream">The stream to read.</param>
		/// <returns>Yields the next line while reading from a memory stream</returns>
		public static IEnumerable<string> ReadStreamLines(Stream stream)
		{
			// Disposing the reader also disposes the caller's stream once enumeration ends.
			using var sr = new StreamReader(stream, Encoding.Default);
			// A stream already read to the end is rewound to the start; a stream partly read is
			// read on from where it stands.
			if (sr.EndOfStream)
			{
				stream.Position = 0;
				sr.DiscardBufferedData();
			}

			for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
			{
				yield return line;
			}
		}

		/// <summary>
		/// Return the Read/Unread status based on X-Mozilla-Status:
		/// </summary>
		/// <param name="email">Email message that needs to parsed</param>
		/// <returns>true - when Read or unknown, false - when not read</returns>
		public static bool TryGetIsReadFlag(Stream email)
		{
			const string XMozillaStatusHeaderStart = "X-Mozilla-Status:";
			try
			{
				// run through the headers and find the Read/unread status flag
				foreach (var line in ReadStreamLines(email))
				{
					int position = line.IndexOf(XMozillaStatusHeaderStart);
					if (position != -1)
					{
						// Takes the 17-character header name plus 5 characters, that is, the first
						// 5 characters of the value; a shorter line throws, and the catch below
						// then reports read.
						var source = line.Substring(position, 22);
						// A value whose last hex digit has the read bit (1) set is read and anything
						// else unread; a missing header, or any error counts as read.
						return (Convert.ToInt32(source.Substring(source.Length - 1), 16) & 1) == 1;
					}
				}

				// If not found, then assume as read
				return true;
			}
			catch
			{
				// On exceptions, return true so that item is created synced state
				return true;
			}
		}
	}
}
