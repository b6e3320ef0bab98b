using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using System;
using System.Security.Cryptography.X509Certificates;

namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Class SharePointOnPremiseConfig.
    /// </summary>
    public class SharePointOnPremiseConfig : OneDriveConfigBase, IOneDriveConfig
    {
        #region Private Members
        /// <summary>
        /// The host name
        /// </summary>
        private readonly string _hostName;
        /// <summary>
        /// The my SharePoint domain
        /// </summary>
        private readonly string _mySharePointDomain;
        /// <summary>
        /// The my SharePoint host
        /// </summary>
        private readonly string _mySharePointHost;
        /// <summary>
        /// The is microsoft team group
        /// </summary>
        private bool _isMicrosoftTeamGroup;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointOnPremiseConfig"/> class.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="importOrExportName">Name of the import or export.</param>
        /// <param name="isSitesMigration">if set to <c>true</c> [is sites migration].</param>
        /// <param name="mySiteUrl">My site URL.</param>
        /// <param name="sharePointTeamSiteUrl">The sharepoint team site URL</param>
        public SharePointOnPremiseConfig(string domainName, string importOrExportName, bool isSitesMigration, string mySiteUrl, string sharePointTeamSiteUrl)
            : base(domainName, importOrExportName, isSitesMigration)
        {
            // For a sites migration all three hosts take the team site URL and mySiteUrl is
            // ignored; otherwise they all take mySiteUrl.
            if (isSitesMigration)
            {
                _hostName = sharePointTeamSiteUrl;
                _mySharePointDomain = sharePointTeamSiteUrl;
                _mySharePointHost = sharePointTeamSiteUrl;
                return;
            }

            _mySharePointDomain = mySiteUrl;
            _hostName = mySiteUrl;
            _mySharePointHost = mySiteUrl;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The MySharePointDomain
        /// </summary>
        public string MySharePointDomain => _mySharePointDomain.TrimEnd('/');

        /// <summary>
        /// Gets the MySharePointHost
        /// </summary>
        public string MySharePointHost => _mySharePointHost.TrimEnd('/');

        /// <summary>
        /// Gets the site name.
        /// </summary>
        /// <value>The site name.</value>
        public string SharePointHost => _hostName.TrimEnd('/');

        /// <summary>
        /// Gets the user unique identifier.
        /// </summary>
        /// <value>The user unique identifier.</value>
        public string SharePointUserId
        {
            get
            {
                // An email-shaped name is returned as it is, with no domain prefix added.
                if (StringUtil.IsValidEmail(_importOrExportName))
                {
                    return _importOrExportName;
                }

                // A name without a backslash gets the domain added, so "jdoe" becomes
                // "DOMAIN\jdoe"; an empty name gives "DOMAIN\".
                return string.IsNullOrEmpty(_importOrExportName) || !_importOrExportName.Contains("\\") 
                        ? $"{DomainName}\\{_importOrExportName}" 
                        : _importOrExportName;
            }
        }

        /// <summary>
        /// The UserEmail
        /// </summary>
        public string UserEmail => String.Empty;

        /// <summary>
        /// The Directory Role TeamSite
        /// </summary>
        public bool IsMicrosoftTeamGroup { get => _isMicrosoftTeamGroup; set => _isMicrosoftTeamGroup = value; }

        public bool IsHybrid => false;
        #endregion


    }
}
