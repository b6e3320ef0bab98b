using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

/// <summary>
/// Provides SharePoint permission management to control the libraries for an import.
/// </summary>
public interface ISharePointPermissionManager
{
    /// <summary>
    /// Resolves the Sharing permissions.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="documentListUniqueId">The document list unique identifier.</param>
    /// <param name="path">The path.</param>
    /// <param name="checkDestinationPermissions">if set to <c>true</c> [check destination permissions].</param>
    /// <param name="isPeoplePickerRequired">Represent option user group to process should resolve user compulsorily.</param>
    /// <param name="aclItems">The ACL items.</param>
    /// <returns>
    /// SharePoint shared with detail.
    /// </returns>
    SharedWithDetail ResolvePermissions(InternalDocument document, Guid documentListUniqueId, string path, bool checkDestinationPermissions, bool isPeoplePickerRequired, List<AclItem> aclItems);

    /// <summary>
    /// Clears this instance.
    /// </summary>
    void Clear();

    /// <summary>
    /// Sets the Documents permissions
    /// </summary>
    /// <param name="sharedWithDetail">The shared with detail.</param>
    /// <param name="document">The document.</param>
    /// <param name="path">The path.</param>
    /// <exception cref="Exception">Exception on error setting permissions.</exception>
    void PatchPermission(SharedWithDetail sharedWithDetail, InternalDocument document, string path);

    /// <summary>
    /// Applies the sharing link parameters.
    /// </summary>
    /// <param name="aclList">The acl list.</param>
    /// <param name="listItemId">The document file guid.</param>
    /// <param name="documentListUniqueId">The document list unique identifier.</param>
    void ApplySharingLinkParameters(List<AclItem> aclList, Guid listItemId, Guid documentListUniqueId, string documentId);
}
