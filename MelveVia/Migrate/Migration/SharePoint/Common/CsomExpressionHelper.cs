/*
 * Builds arrays of CSOM load expressions that name which list item and list properties a client
 * context should fetch. There are two item builders. The report builder starts from a fixed set of
 * checkout, version history and file/folder properties and extends it by export platform. The
 * other builder starts from field values and file/folder details, then adds the description
 * column, the OneDrive version string and any custom fields the caller names. The list builders
 * return one property set, either as a single Include over a collection or as separate expressions
 * for one list. No method keeps state, and each call builds a new array.
 */
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public static class CsomExpressionHelper
{

    /// <summary>
    /// Reads configuration.MigrationPlatform without a null check, so a null configuration throws
    /// here, unlike CreateListItemLoadExpressions. A platform that matches neither branch below
    /// gets only the 19 base expressions.
    /// </summary>
    public static Expression<Func<ListItem, object>>[] CreateListItemLoadExpressionsReport(
        MelveVia.Migrate.Migration.Core.Configuration configuration)
    {
        List<Expression<Func<ListItem, object>>> expressionList = new List<Expression<Func<ListItem, object>>>();
        expressionList.Add(li => li.FileSystemObjectType);
        expressionList.Add(li => li["CheckoutUser"]);
        expressionList.Add(li => li["CheckoutUserId"]);
        expressionList.Add(li => li["vti_versionhistory"]);
        expressionList.Add(li => li.FieldValuesAsText);
        expressionList.Add(li => li["CheckedOutTitle"]);
        expressionList.Add(li => li["Created"]);
        expressionList.Add(li => li["CheckedOutTitle"]);
        expressionList.Add(li => li.Id);
        expressionList.Add(li => li.File.Length);
        expressionList.Add(li => li.File.ServerRelativeUrl);
        expressionList.Add(li => li.File.Title);
        expressionList.Add(li => li.File.CheckOutType);
        expressionList.Add(li => li.File.Name);
        expressionList.Add(li => li.File.ListItemAllFields.HasUniqueRoleAssignments);
        expressionList.Add(li => li.Id);
        expressionList.Add(li => li.Folder.ServerRelativeUrl);
        expressionList.Add(li => li.Folder.Name);
        expressionList.Add(li => li.Folder.ListItemAllFields.HasUniqueRoleAssignments);

        // additionalProperties is the same List instance, not a copy, so the platform-specific
        // adds below land in the array built from expressionList.
        var additionalProperties = expressionList;

        // The three SharePoint export variants also read the file and folder unique IDs and the
        // VirusStatus field; for example, SharePointExternal yields 19 + 3 = 22 expressions.
        if (
           configuration.MigrationPlatform == MigrationPlatformExport.SharePoint
           || configuration.MigrationPlatform == MigrationPlatformExport.SharePointExternal
           || configuration.MigrationPlatform == MigrationPlatformExport.SharePointNoPackage
        )
        {
            additionalProperties.Add(li => li.File.UniqueId);
            additionalProperties.Add(li => li.Folder.UniqueId);
            additionalProperties.Add(li => li["VirusStatus"]);
        }

        // The platform values checked here and above differ, so at most one of the two blocks
        // runs; OneDrive also ends with 22 expressions.
        if (configuration.MigrationPlatform == MigrationPlatformExport.OneDrive)
        {
            additionalProperties.Add(li => li["CheckedOutTitle"]);
            additionalProperties.Add(li => li["_UIVersionString"]);
            additionalProperties.Add(li => li["CheckoutUser"]);
        }

        return expressionList.ToArray();
    }

    /// <summary>
    /// What the export reads of one list item (ListItemCsomHelper.MapSharePointItem and the
    /// permission reads): its field values, its file or folder and whether either has unique
    /// permissions; the description column (_ExtendedDescription) when asked, which libraries
    /// without it refuse, and each custom field named.
    /// </summary>
    public static Expression<Func<ListItem, object>>[] CreateListItemLoadExpressions(
        MelveVia.Migrate.Migration.Core.Configuration configuration, List<string> customFields, bool includeDescriptionColumn)
    {
        var expressionList = new List<Expression<Func<ListItem, object>>>
        {
            li => li.Id,
            li => li.FileSystemObjectType,
            li => li.FieldValues,
            li => li.HasUniqueRoleAssignments,
            li => li.File.Length,
            li => li.File.ServerRelativeUrl,
            li => li.File.UniqueId,
            li => li.File.LinkingUrl,
            li => li.File.UIVersionLabel,
            li => li.File.CheckInComment,
            li => li.File.ListItemAllFields.HasUniqueRoleAssignments,
            li => li.Folder.ServerRelativeUrl,
            li => li.Folder.UniqueId,
            li => li.Folder.ListItemAllFields.HasUniqueRoleAssignments,
        };

        if (includeDescriptionColumn)
        {
            expressionList.Add(li => li["_ExtendedDescription"]);
        }

        // As in the report's expressions, a OneDrive export also reads the version string.
        if (configuration?.MigrationPlatform == MigrationPlatformExport.OneDrive)
        {
            expressionList.Add(li => li["_UIVersionString"]);
        }

        // A null customFields is treated as empty. For example, fields ["A", "B"], no description
        // column and a non-OneDrive platform give 14 + 2 = 16 expressions.
        foreach (var field in customFields ?? Enumerable.Empty<string>())
        {
            // Each foreach pass gets its own field variable, so each lambda indexes the name from
            // its own pass, not the last name.
            expressionList.Add(li => li[field]);
        }

        return expressionList.ToArray();
    }

    /// <summary>
    /// The properties of each list that SharePointHelper.BuildInternalSharePointList reads.
    /// </summary>
    public static Expression<Func<ListCollection, object>>[] CreateListCollectionLoadExpressions()
    {
        // A single expression whose Include requests the listed properties on every list in the
        // collection, with each role assignment's member and role definition bindings nested
        // inside.
        return new Expression<Func<ListCollection, object>>[]
        {
            lists => lists.Include(
                l => l.Id, l => l.Title, l => l.Created, l => l.BaseTemplate, l => l.BaseType, l => l.EntityTypeName,
                l => l.ItemCount, l => l.Hidden, l => l.LastItemModifiedDate, l => l.EnableVersioning, l => l.IsCatalog,
                l => l.SchemaXml, l => l.Fields, l => l.RootFolder.ServerRelativeUrl, l => l.RootFolder.Properties,
                l => l.RoleAssignments.Include(ra => ra.Member, ra => ra.RoleDefinitionBindings))
        };
    }

    /// <summary>
    /// The same properties as CreateListCollectionLoadExpressions, for one list.
    /// </summary>
    public static Expression<Func<List, object>>[] CreateListLoadExpressions()
    {
        // Each property is a separate expression here, while the collection version wraps them in
        // one Include, so a property added to one method has to be added to the other as well.
        return new Expression<Func<List, object>>[]
        {
            l => l.Id, l => l.Title, l => l.Created, l => l.BaseTemplate, l => l.BaseType, l => l.EntityTypeName,
            l => l.ItemCount, l => l.Hidden, l => l.LastItemModifiedDate, l => l.EnableVersioning, l => l.IsCatalog,
            l => l.SchemaXml, l => l.Fields, l => l.RootFolder.ServerRelativeUrl, l => l.RootFolder.Properties,
            l => l.RoleAssignments.Include(ra => ra.Member, ra => ra.RoleDefinitionBindings)
        };
    }
}
