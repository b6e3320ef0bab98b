using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

using Independentsoft.Exchange;

using NLog;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    /// <summary>
    /// Discovers the public folder tree and marks every folder found as a public folder, including
    /// folders that hold no items.
    /// </summary>
    public class PublicFolderDiscoveryService : IExchangeFolderDiscoveryService
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly Configuration configuration;
        private readonly ItemToScan user;
        private readonly IAuthenticatedService service;
        private readonly string delegationEmail;

        /// <summary>
        /// Constructor for PublicFolderDiscoveryService.
        /// </summary>
        /// <param name="configuration">The configuration to use.</param>
        /// <param name="user">The user to discover the public folders for.</param>
        /// <param name="service">The Exchange service to use.</param>
        public PublicFolderDiscoveryService(
            Configuration configuration,
            ItemToScan user,
            IAuthenticatedService service
        )
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Constructor for PublicFolderDiscoveryService.
        /// </summary>
        /// <param name="service">The Exchange service to use.</param>
        /// <param name="configuration">The configuration to use.</param>
        /// <param name="user">The user to discover the public folders for.</param>
        /// <param name="delegationEmail">The email address of the delegation the user is acting under.</param>
        public PublicFolderDiscoveryService(
            IAuthenticatedService service,
            Configuration configuration,
            ItemToScan user,
            string delegationEmail)
            : this(configuration, user, service)
        {
            // With a delegation address, the public folder root is resolved through that mailbox
            // instead of the authenticated account.
            this.delegationEmail = delegationEmail;
        }

        public IGenericSqliteBackedDictionary<ExchangeScanFolder> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// Retrieves a dictionary of public mail folders that the user has read access to.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
        /// <returns>A dictionary of public mail folders that the user has read access to.</returns>
        public IGenericSqliteBackedDictionary<ExchangeScanFolder> Find(CancellationToken cancellationToken)
        {
            /// Using sqlite-backed dictionary to allow scanning large numbers of folders while keeping memory low.
            var result = EnvironmentScanUtils.BuildBackedDictionary<ExchangeScanFolder>(configuration, user.ItemKey.ToString(), "public-folder");

            cancellationToken.ThrowIfCancellationRequested();

            Folder htmlFolder;
            try
            {
                log.Debug("Start public folder");
                // "publicfoldersroot"
                var publicFolderRootId = string.IsNullOrEmpty(delegationEmail)
                    ? new StandardFolderId(StandardFolder.PublicFoldersRoot)
                    : new StandardFolderId(StandardFolder.PublicFoldersRoot, new Mailbox(delegationEmail));

                // If resolving the root throws or returns null, the result is an empty dictionary
                // rather than an error, so callers cannot tell "no access" apart from "no
                // folders".
                htmlFolder = service.GetFolder(publicFolderRootId, FolderPropertyPath.AllPropertyPaths);
            }
            catch (Exception ex)
            {
                log.Error(ex, "PublicFolder error");
                return result;
            }

            if (htmlFolder == null)
            {
                log.Warn("PublicFoldersRoot not found.");
                return result;
            }

            foreach (var publicSubFolder in EnumerateFolders(service, htmlFolder.FolderId, cancellationToken, string.Empty))
            {
                // Keys come from each folder's Name, so two folders yielding the same Name would
                // make Add collide.
                result.Add(publicSubFolder.Name, publicSubFolder);
            }

            return result;
        }

        /// <summary>
        /// Traverses the folder hierarchy under the specified parent folder and returns an
        /// enumerable collection of scanned mail folders.
        /// </summary>
        /// <param name="service">The authenticated service resolver that provides access to the Exchange server.</param>
        /// <param name="parentFolderId">The folder ID of the parent folder to start the search from.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
        /// <param name="parentPath">The path of the parent folder.</param>
        /// <returns>An enumerable collection of scanned mail folders found under the specified parent folder.</returns>
        internal IEnumerable<ExchangeScanFolder> EnumerateFolders(
            IAuthenticatedService service,
            FolderId parentFolderId,
            CancellationToken cancellationToken,
            string parentPath
       )
        {
            // Checked once per recursion level, before each folder's children are listed.
            cancellationToken.ThrowIfCancellationRequested();

            FindFolderResponse htmlFolders;
            try
            {
                // This call passes no page view, so a folder with many children is read in a
                // single request, unlike the mailbox scan.
                htmlFolders = service.FindFolder(parentFolderId);
            }
            catch (Exception ex)
            {
                log.Error(ex, "FindSubFolders failed for {parentId}", parentFolderId.Id);
                yield break;
            }

            // The warning fires only at the top level, because an empty parentPath marks the root
            // call.
            if (string.IsNullOrEmpty(parentPath) && htmlFolders.Folders.Count == 0)
            {
                log.Warn("Warning: No public mail folders found for user");
                yield break;
            }

            for (var i = 0; i < htmlFolders.Folders.Count; i++)
            {
                var htmlFolder = htmlFolders.Folders[i];

                // Paths are built from display names joined by "//", e.g. "Sales" then "EU" gives
                // "Sales//EU", and top-level folders have no leading separator.
                var pSeparator = string.IsNullOrEmpty(parentPath) ? string.Empty : "//";
                var pPath = parentPath + pSeparator + htmlFolder.DisplayName;

                log.Debug("Exchange Folder: {0}", pPath);

                yield return new ExchangeScanFolder(htmlFolder, pPath, ExchangeFolderType.PublicFolder);

                // The traversal is depth-first, and each child receives the full path of its
                // parent.
                foreach (var publicSubFolder in EnumerateFolders(service, htmlFolder.FolderId, cancellationToken, pPath))
                {
                    yield return publicSubFolder;
                }
            }
        }
    }
}
