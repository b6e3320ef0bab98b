using System.Linq;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using static MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.Teams;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using TeamsPrivateChatDetails = global::MelveVia.Migrate.Migration.Microsoft.Models.Teams.TeamsPrivateChatDetails;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamMessageBuilder
{
	/// <summary>
	/// Builds an <see cref="IInternalMailMessage"/> from a <see cref="Message"/>.
	/// </summary>
	/// <param name="buildChannelMessageArg">The message to convert.</param>
	/// <returns>The converted <see cref="IInternalMailMessage"/>.</returns>
	IInternalMailMessage BuildInternalMailFromChannelMessage(
        BuildChannelMessageArgs buildChannelMessageArg);

    /// <summary>
	/// Builds an <see cref="Message"/> from an <see cref="IInternalMailMessage"/>.
	/// </summary>
	/// <param name="configuration">The current configuration.</param>
	/// <param name="userId">The user Id of the user we are processing.</param>
	/// <param name="internalMessage">The message to convert.</param>
	/// <returns>The converted <see cref="Message"/>.</returns>
	Message BuildChannelMessageFromInternalMailMessage(
		Configuration configuration, string userId, IInternalMailMessage internalMessage);

	/// <summary>
	/// Parses the htmlBody to find the quote author User Id.
	/// </summary>
	/// <param name="htmlBody">Message body in HTML format.</param>
	/// <returns>The user Id of the quote author.</returns>
	string ParseQuoteAuthorId(string htmlBody);

    /// <summary>
    /// Swaps the quote author in the HTML body for the given domain-replaced user name.
    /// </summary>
    string ReplaceQuoteAuthor(string htmlBody, string domainReplacedUserName);

	/// <summary>
	/// Builds an <see cref="InternalPrivateChatRehydrationMessage" /> from <see cref="TeamsPrivateChatDetails" />.
	/// </summary>
	/// <param name="chatDetails">The private chat details.</param>
	/// <param name="allSourceUsers">The sorce tenant users.</param>
	/// <returns>The converted <see cref="InternalPrivateChatRehydrationMessage" />.</returns>
	InternalPrivateChatRehydrationMessage BuildPrivateChatRehydrationMessageExport(TeamsPrivateChatDetails chatDetails,
        IDictionary<string, UserGroupDetailed> allSourceUsers);

	/// <summary>
	/// Prepends the private chat rehydration message with the link file (directly, or batched).
	/// </summary>
	/// <param name="loader">The internal object loader.</param>
	/// <param name="rehydrationMessageId">The id of the rehydration message.</param>
	/// <param name="messageIds">The list of existing private chat message ids.</param>
	/// <param name="emailFolderName">The temporary folder name to use.</param>
	/// <param name="configuration">The configuration.</param>
	/// <param name="userId">The user Id of the original message sender.</param>
	/// <param name="allUsers">All tenant users.</param>
	/// <param name="maxMessageLength"> Maximum allowed length (in chars)
	/// of a teams message without being truncated or cut off.</param>
	/// <returns>The collection of new private chat ids, for the batched messages.</returns>
	List<string> BuildPrivateChatRehydrationMessageImport(
        IInternalObjectLoader loader, string rehydrationMessageId, List<string> messageIds,
		string emailFolderName, Configuration configuration, string userId, IDictionary<string, 
        UserGroupDetailed> allUsers, int maxMessageLength);

	/// <summary>
	/// Builds a single line entry for a <see cref="InternalPrivateChatRehydrationMessageEntry"/>.
	/// </summary>
	/// <param name="internalMailMessage">The mail message to build a line from.</param>
	/// <returns>A line entry in the format described in <see cref="Models.PrivateChatRehydrationMessageEntry"/>.</returns>
	string BuildPrivateChatRehydrationMessageLine(InternalPrivateChatRehydrationMessageEntry internalMailMessage);

	/// <summary>
	/// Load the rehydration message entry from IInternalObjectLoader.
	/// </summary>
	/// <param name="messageId">The id of the teams private chat message.</param>
	/// <param name="configuration">The configuration.</param>
	/// <param name="userId">The user to load the rehydration message as.</param>
	/// <returns>The rehydration message entry.</returns>
	InternalPrivateChatRehydrationMessageEntry LoadRehydrationMessageEntry(
        string messageId, Configuration configuration, string userId);

    /// <summary>
	/// Checks whether provided chat message is a private chat rehydration message.
	/// </summary>
	/// <param name="messageBody">The message to check.</param>
	/// <returns>The matched identifier inside the <paramref name="messageBody"/> if it's a rehydration message.
	/// Null otherwise.</returns>
    PrivateChatRehydrationMessageIdentifier ParsePrivateChatRehydrationMessageIdentifier(string messageBody);
}
