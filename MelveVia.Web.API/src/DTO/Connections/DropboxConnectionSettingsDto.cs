using FluentValidation;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for a Dropbox connection to migrate files and folders.
/// </summary>
public class DropboxConnectionSettingsDto : IConnectionSettingsDto
{
    /// <summary>
    /// The team administrator email address to use for the connection.
    /// </summary>
    public required string TeamAdminEmailAddress { get; set; }
    
    /// <summary>
    /// The test username to use for the connection.
    /// </summary>
    public required string TestUserName { get; set; }
    
    /// <summary>
    /// The OAuth authorisation code required to exchange for valid access and refresh tokens.
    /// </summary>
    [WriteOnlySecret]
    public required string AuthorisationCode { get; set; }

    /// <summary>
    /// Set to <c>true</c> when the code to exchange for OAuth tokens has already been set.
    /// </summary>
    public bool SaveWithoutOAuth { get; set; }
}
