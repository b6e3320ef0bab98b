/*
 * Holds the settings for a SharePoint connection: admin credentials, domain and version must be
 * set when the object is created, and the site, test and admin URLs are optional.
 */
using MelveVia.Migrate.Migration.Core;
using FluentValidation;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Authentication;
using ObbeNo.Domain.Common;

namespace MelveVia.Web.API.DTO.Connections
{
    public class SharepointConnectionSettingsDto : IConnectionSettingsDto
    {
        public required string AdminDetails { get; set; }
        [WriteOnlySecret]
        public required string AdminPassword { get; set; }
        public required string DomainName { get; set; }
        public required SharePointVersion SharePointVersion { get; set; }
        /// <summary>
        /// Unlike the members above, these nullable members may be left unset when the object is
        /// created.
        /// </summary>
        public string? SharepointUrl { get; set; }
        public string? TestSharepointSitePathAndLibraryTitle { get; set; }
        public string? MySitesUrl { get; set; }
        public string? TestUsername { get; set; }
        public string? CentralAdministrationUrl { get; set; }
    }
}
