/*
 * Holds settings shared by the configuration types. The constructor trims the domain and the
 * import/export name and fixes the site flag, which cannot change afterwards.
 */
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using System;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

    public class OneDriveConfigBase : IOneDriveConfigBase
    {
        protected string _authenticateUrl;
        protected string _importOrExportName;

        public string DomainName { get; set; }
        /// <summary>
        /// Trailing slashes are stripped on read only, and the stored value is unchanged. TrimEnd
        /// removes every trailing slash, so "a/b//" reads as "a/b", and null is returned as null.
        /// </summary>
        public string AuthenticateUrl { get => _authenticateUrl == null || !_authenticateUrl.EndsWith("/") ? _authenticateUrl : _authenticateUrl.TrimEnd('/'); set => _authenticateUrl = value; }
        public string ServerRelativeUrl { get; set; }
        public string ListTitle { get; set; }
        public bool IsTeamSite { get => _isTeamSite; }
        private readonly bool _isTeamSite;

        public OneDriveConfigBase(string domainName, string importOrExportName, bool isSitesMigration)
        {
            _isTeamSite = isSitesMigration;
            // The null-conditional calls keep null inputs null instead of throwing.
            DomainName = domainName?.Trim();
            _importOrExportName = importOrExportName?.Trim();
            
        }
    }
