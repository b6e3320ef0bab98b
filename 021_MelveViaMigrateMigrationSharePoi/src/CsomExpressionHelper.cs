using Microsoft.SharePoint.Client;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public static class CsomExpressionHelper
{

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

        var additionalProperties = expressionList;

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

        if (configuration.MigrationPlatform == MigrationPlatformExport.OneDrive)
        {
            additionalProperties.Add(li => li["CheckedOutTitle"]);
            additionalProperties.Add(li => li["_UIVersionString"]);
            additionalProperties.Add(li => li["CheckoutUser"]);
        }

        return expressionList.ToArray();
    }
}
