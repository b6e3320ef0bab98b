using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

/// <summary>
/// Provides SharePoint library management to control the libraries for an import.
/// </summary>
public interface ISharePointLibraryManager
{
    /// <summary>
    /// Gets the site lists.
    /// </summary>
    Dictionary<Guid, InternalSharePointList> SiteLists { get; }

    /// <summary>
    /// Gets the field name lookup for SiteGroups type of field type.
    /// </summary>
    Dictionary<string, string> FieldNameType { get; }

    /// <summary>
    /// Initialises the specified site URL.
    /// </summary>
    /// <param name="siteUrl">The site URL.</param>
    void Initialise(string siteUrl);
        
    /// <summary>
    /// Checks the create required fields.
    /// </summary>
    /// <param name="listUniqueId">The list unique identifier.</param>
    void CheckCreateRequiredFields(Guid listUniqueId);

    /// <summary>
    /// Checks the create custom field.
    /// </summary>
    /// <param name="documentListUniqueId">The document list unique identifier.</param>
    /// <param name="internalSharePointListField">The internal share point list field.</param>
    void CheckCreateCustomField(Guid documentListUniqueId, InternalSharePointListField internalSharePointListField);

    /// <summary>
    /// Gets the list unique identifier.
    /// </summary>
    /// <param name="isSitesMigration">if set to <c>true</c> [is sites migration].</param>
    /// <param name="libraryTitle">The library title.</param>
    /// <returns>Retrieved internal sharepoint list.</returns>
    InternalSharePointList GetListUniqueId(bool isSitesMigration, string libraryTitle);

    /// <summary>
    /// Sets up library.
    /// </summary>
    /// <param name="libraryIdTitle">The library.</param>
    /// <param name="teamSiteDocumentLibraryTitle">The team site document library title.</param>
    /// <returns>Configured Internal sharepoint list.</returns>
    InternalSharePointList SetUpLibrary(SharePointDocumentLibrary libraryIdTitle, string teamSiteDocumentLibraryTitle);

    /// <summary>
    /// Gets the list unique identifier by title.
    /// </summary>
    /// <param name="libraryTitle">The library title.</param>
    /// <returns>Retrieved internal sharepoint list.</returns>
    InternalSharePointList GetListUniqueIdByTitle(string libraryTitle);
}
