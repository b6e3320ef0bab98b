using System;
using System.Collections.Generic;
using static MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

/// <summary>
/// Exports channel and private chat messages as email files, and handles rehydration messages.
/// </summary>
public interface ITeamMessageExporter
{
	void ExportPrivateChatMessages();

    /// <summary>
	/// Exports a team channel message locally as an .html email
	/// </summary>
	/// <param name="channelMessages">MS Graph channel message.</param>	
	/// <param name="conversationDisplayName">Channel display name.</param>
	void ExportChannelMessagesEmail(Message channelMessages, string conversationDisplayName, bool isPrivateChat);

    /// <summary>
    /// Takes a channel message and exports it as an .eml (and .html) email file.
    /// This method does not add the content of any nested reply messages.
    /// </summary>
    /// <param name="subject">the name of the channel message.</param>
    /// <param name="channelMessage"> message to export.</param>
    /// <param name="toEmail"> To email address of the .eml message </param>
    /// <param name="fromEmailAddress"> From email address of the .eml message </param>
    /// <param name="references"> a list of refences to add to the email. </param>
    /// <param name="channelName">Name of the channel.</param>
    /// <returns> true if an eml file is written to disk. </returns>
    bool ExportChannelMessageEmail(
		string subject, Message channelMessage, List<string> toEmail, string fromEmailAddress, 
        ref List<string> references, string channelName, bool isPrivateChat, string chatId = null);

    /// <summary>
    /// references is passed by ref so each reply can extend the same chain of email references.
    /// </summary>
    void ExportReplyMessages(List<string> toEmails, string subject, string channelName, ref List<string> emailReferences,
        IEnumerable<Message> channelMessageReplies, bool isPrivateChat);

	void ExportChannelMessages(Guid groupId);

    void ExportPrivateChatRehydrationMessages();
	/// <summary>
	/// Checks that the private chats API can be reached before an export.
	/// </summary>
	void TestPrivateChatsApiConnection();
}
