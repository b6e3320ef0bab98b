using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using Microsoft.Kiota.Abstractions;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

/// <summary>
///     Service interface for Microsoft Graph operations related to email and mailbox management.
///     Provides methods to retrieve messages, mail folders, and mail content using Microsoft Graph API.
/// </summary>
public interface IEmailService
{
    /// <summary>
    ///     Asynchronously fetches messages from a specific mail folder using Microsoft Graph API.
    /// </summary>
    /// <param name="getMailFolderMessagesArgs">Arguments containing folder details and processing callbacks</param>
    /// <returns>A Task representing the asynchronous operation</returns>
    /// <exception cref="ArgumentNullException">Thrown when getMailFolderMessagesArgs is null</exception>
    /// <exception cref="ArgumentException">Thrown when required parameters are missing or invalid</exception>
    /// <exception cref="ODataError">Thrown when the Graph API returns an error (mail folder not found, insufficient permissions, etc.)</exception>
    Task GetMailFolderMessagesAsync(GetMailFolderMessagesArgs getMailFolderMessagesArgs);

    /// <summary>
    ///     Gets a specific message by its ID using Microsoft Graph API.
    /// </summary>
    /// <param name="userId">ID of the mail user</param>
    /// <param name="messageId">Message ID to retrieve</param>
    /// <param name="headers">Optional request headers for immutable IDs and other options</param>
    /// <param name="select">Optional array of properties to select for performance optimization</param>
    /// <returns>Message object if found</returns>
    /// <exception cref="ArgumentException">Thrown when userId, mail folder ID is invalid</exception>
    /// <exception cref="ODataError">Thrown when the Graph API returns an error (message not found, insufficient permissions, etc.)</exception>
    Task<MsGraphMessage> GetMessage(string userId, string messageId, RequestHeaders headers = null, string[] select = null);

    /// <summary>
    ///     Downloads Mime Content and returns as Stream.
    /// </summary>
    /// <param name="message">Message with identifier of Mime Content</param>
    /// <param name="destinationStream">destination stream for message copy</param>
    /// <param name="userId">User ID</param>
    /// <param name="tempFilePath">Temp file path</param>
    /// <param name="headers">Optional request headers for immutable IDs and other options</param>
    /// <returns>Message with Mime Content</returns>
    Task<MsGraphMessage> GetMessageMimeContent(MsGraphMessage message, Stream destinationStream, string userId, string tempFilePath = null, RequestHeaders headers = null);

    /// <summary>
    ///     Gets all messages across all folders in a mailbox using Microsoft Graph delta query API.
    /// </summary>
    /// <param name="userId">Microsoft Graph user ID (email address or object ID)</param>
    /// <param name="filter">Optional OData $filter parameter to reduce data transfer</param>
    /// <param name="select">Optional OData $select parameter to limit returned fields</param>
    /// <param name="onMessageReceived">Callback action to handle each message received</param>
    /// <param name="cancellationToken">Optional cancellation token for async operation</param>
    /// <returns>Task representing the async operation</returns>
    Task GetMailboxMessagesAsync(
        string userId,
        string filter,
        string[] select,
        Action<MsGraphMessage> onMessageReceived,
        CancellationToken cancellationToken);
}
