/*
 * Describes a mail message the migration works on: header fields, sender and recipient lists,
 * bodies, attachments, flags and folder markers, plus a raw MIME byte form and an EML file form.
 * It also inherits IPersistable's Id, Exists, Save, Load and Delete, as well as IFailedItemRetry
 * and IDisposable, so one instance is both stored and disposed of. SetConfiguration hands it a
 * Configuration, and InitDbAccess hands it a Configuration together with a user id.
 */
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Represents an internal mail message with functions for saving to disk.
/// </summary>
public interface IInternalMailMessage : IDisposable, IPersistable, IFailedItemRetry
{
    string Body { get; set; }
    List<ColoredCategory> Categories { get; set; }
    string CharacterSet { get; set; }
    string Charset { get; set; }
    /// <summary>
    /// EmailDateStr has only a getter, so callers change the date through EmailDate, SetDate or
    /// SetDateTime.
    /// </summary>
    DateTime EmailDate { get; set; }
    string EmailDateStr { get; }
    string Exception { get; set; }
    string ExchangeMessageClass { get; set; }
    List<ExtendedMapiProperty> ExtendedMapiProperties { get; set; }
    DateTime FlagCompleteTime { get; set; }
    DateTime FlagDueTime { get; set; }
    DateTime FlagStartTime { get; set; }
    string FolderName { get; set; }
    string From { get; set; }
    string FromAddress { get; set; }
    string FromName { get; set; }
    /// <summary>
    /// The Internal* members are a second set of sender, recipient, subject, id, date and
    /// attachment-flag properties beside From, Subject, MessageId and the To/CC/Bcc methods; the
    /// interface does not tie the two sets together.
    /// </summary>
    List<string> InternalCcAddresses { get; set; }
    List<string> InternalBccAddresses { get; set; }
    DateTime InternalDate { get; set; }
    string InternalFromAddress { get; set; }
    bool InternalHasAttachment { get; set; }
    string InternalMessageId { get; set; }
    string InternalSubject { get; set; }
    List<string> InternalToAddresses { get; set; }
    /// <summary>
    /// The folder and state markers are independent bools, so nothing here stops, say, IsInbox and
    /// IsTrash from both being true.
    /// </summary>
    bool IsArchive { get; set; }
    bool IsAttachment { get; set; }
    bool IsChat { get; set; }
    bool IsVault { get; set; }
    bool IsDraft { get; set; }
    bool IsEmailDateLocal { get; set; }
    bool IsFlagged { get; set; }
    bool IsImportant { get; set; }
    bool IsInbox { get; set; }
    bool IsRead { get; set; }
    bool IsRecoverableItem { get; set; }
    bool IsSent { get; set; }
    bool IsSpam { get; set; }
    bool IsTask { get; set; }
    bool IsTrash { get; set; }
    List<string> Labels { get; set; }
    string LastErrorText { get; }
    string Mailer { get; set; }
    /// <summary>
    /// The enum has aliases: Flag, Flagged and FollowUp all equal Marked, MarkedAsComplete equals
    /// Complete, and NoFlag equals None. A comparison with any alias therefore matches the same
    /// stored value.
    /// </summary>
    MailFlagStatus MailFlagStatus { get; set; }
    string Md5Hash { get; set; }
    string MessageId { get; set; }
    string SourceId { get; set; }
    /// <summary>
    /// Nullable, so an unset platform stays null and differs from MigrationPlatformExport.Unknown,
    /// which is 0.
    /// </summary>
    MigrationPlatformExport? SourcePlatform { get; set; }
    int MessageSize { get; set; }
    /// <summary>
    /// These counts are read-only and sit beside index-based getters such as GetToAddr,
    /// GetAttachmentData and GetHeaderFieldName, which take an int position.
    /// </summary>
    int NumAttachments { get; }
    int NumBcc { get; }
    int NumCC { get; }
    int NumHeaderFields { get; }
    int NumTo { get; }
    byte[] Rfc822Message { get; set; }
    string Sender { get; set; }
    int Size { get; }
    byte[] StoreIVBytes { get; set; }
    byte[] StoreKeyBytes { get; set; }
    int StoreRandomValue { get; set; }
    string Subject { get; set; }
    string UserId { get; set; }

    string Header { get; }

    /// <summary>
    /// Single recipient and attachment adds return bool, while AddMultipleTo, AddMultipleCC and
    /// AddMultipleBcc take all their addresses in one string.
    /// </summary>
    bool AddBcc(string friendlyName, string emailAddress);
    bool AddCC(string friendlyName, string emailAddress);
    bool AddDataAttachment(string fileName, byte[] content);
    /// <summary>
    /// Takes an explicit content type, which AddDataAttachment does not.
    /// </summary>
    bool AddDataAttachment2(string fileName, byte[] content, string contentType);
    void AddHeaderField(string name, string text);
    void AddHeaderField2(string name, string text);
    void AddHtmlAlternativeBody(string bodyText);
    void AddLabel(string label);
    bool AddMultipleCC(string addresses);
    bool AddMultipleBcc(string addresses);
    bool AddMultipleTo(string addresses);
    void AddPlainTextAlternativeBody(string bodyText);
    bool AddTo(string friendlyName, string emailAddress);
    void AppendToBody(string text);
    void ClearBcc();
    void ClearCC();
    void ClearTo();
    void DropAttachments();
    bool DropSingleAttachment(int index);
    byte[] GetAttachmentData(int index);
    string GetAttachmentFilename(int index);
    int GetAttachmentSize(int index);
    string GetBccAddr(int index);
    string GetBccName(int index);
    string GetCcAddr(int index);
    string GetCcName(int index);
    DateTime GetDateTime();
    string GetForwardedHeader();
    string GetHeaderField(string name);
    string GetHeaderFieldName(int index);
    string GetHeaderFieldValue(int index);
    string GetHtmlBody();
    string GetHtmlForwardedHeader();
    byte[] GetMimeBinary();
    string GetPlainTextBody();
    int GetSize();
    string GetToAddr(int index);
    string GetToName(int index);
    List<string> GetUniqueRecipients(RecipientType type);
    bool HasHeaderMatching(string fieldName, string valuePattern, bool caseSensitive);
    bool HasHtmlBody();
    bool HasPlainTextBody();
    bool IsInSpecialFolder();
    bool LoadEml(string fileName);
    PartialMailEntry LoadPartial(string guid);
    void RemoveHeaderField(string name);
    void SaveEml(string fileName);
    void SetAttachmentFilename(int index, string fileName);
    void SetConfiguration(Configuration configuration);
    /// <summary>
    /// The local flag is a nullable bool that defaults to null, giving a third choice besides true
    /// and false; SetDateTime takes no such flag.
    /// </summary>
    void SetDate(DateTime dt, bool? local = default(bool?));
    void SetDateTime(DateTime dt);
    bool SetFromMimeBytes(byte[] arr);
    void SetHtmlBody(string html);
    void SetHtmlBodyWithCharset(string charset, byte[] bytes);
    void SetTextBody(string bodyText, string contentType);
    string ToString();
    void UpdateField(string field, object obj);
    void InitDbAccess(Configuration configuration, string userId);
    string GetMetadataId();
    string AddRelatedData(string fileName, byte[] inData);
}
